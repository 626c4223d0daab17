/*
 * Checks that SettingsService gives back a bool and a List<string>, in order. The keys are new
 * GUIDs, so no earlier value under the same key can be read back.
 */
using NUnit.Framework;
using System;
using System.Collections.Generic;

namespace Fenvaza.Pathfinder.Services.SettingsService
{
    [TestFixture]
    public class SettingsServiceTests
    {
        [Test]
        public void PlainValuesAndListsCanBeStored() {
            var settings = new SettingsService();
            var flag = Guid.NewGuid().ToString();
            var names = Guid.NewGuid().ToString();

            settings.SetValue(flag, true);
            settings.SetValue(names, new List<string> { "Fe", "O" });

            Assert.IsTrue(settings.GetValue<bool>(flag));
            CollectionAssert.AreEqual(new[] { "Fe", "O" }, settings.GetValue<List<string>>(names));
        }
    }
}
