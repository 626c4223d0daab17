/*
 * Marks NUnit tests with the "Manual" category so test runs can include or exclude them by
 * category.
 */
using NUnit.Framework;

namespace Fenvaza.Pathfinder.Common
{
    public class ManualTestAttribute : CategoryAttribute
    {
        public ManualTestAttribute() : base("Manual")
        {
        }
    }
}
