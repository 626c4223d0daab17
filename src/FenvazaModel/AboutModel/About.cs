/*
 * Returns fixed identity values for the plug-in; every getter except DetectorModels builds a new
 * object on each read, always from the same literals, so repeated reads compare equal.
 */
using Fenvaza.Interface.v1.About;
using System;

namespace Fenvaza.Pathfinder.FenvazaModel.AboutModel
{
    public class About : IAbout
    {
        public Guid Id => new Guid("f2581d08-8cc5-46a5-9104-ce47593f49b8");

        public Version FenvazaVersion => new Version(1, 0);

        public Version ApplicationVersion => new Version(0, 0);

        public string FenvazaName => "PathfinderFenvaza";

        public string ApplicationName => "PathFinder";

		public string[] DetectorModels { get; } = new[] { "Unkown" };
	}
}
