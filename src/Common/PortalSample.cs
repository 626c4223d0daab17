using BitMiracle.LibTiff.Classic;
using Fenvaza.Interface.v1.ApplicationLogger;
using Fenvaza.Pathfinder.Services;
using System;
using System.Collections.Generic;
using System.IO;

namespace Fenvaza.Pathfinder.Common
{
    /// <summary>
    /// Test helper: a sample folder for the portal stand-in (stubs/TEPortal), which stands for the
    /// running mapping software while the folder exists.
    /// </summary>
    internal class PortalSample : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "PortalSample_" + Guid.NewGuid().ToString("N"));

        /// <summary>SI resolution 256x192, image resolution 1024x768, a run of 3 frames of 100 ms.</summary>
        public PortalSample(string parameters = "200 256\n201 192\n202 100\n203 3\n213 0\n100 1024\n101 768\n") {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "parameters.txt"), parameters);
            Environment.SetEnvironmentVariable("TEPORTAL_SAMPLE_FOLDER", Folder);
        }

        /// <summary>Points the stand-in at a folder that does not exist: the mapping software is not running.</summary>
        public static void None() {
            Environment.SetEnvironmentVariable("TEPORTAL_SAMPLE_FOLDER", Path.Combine(Path.GetTempPath(), "PortalSample_none"));
        }

        /// <summary>
        /// Adds a map as the mapping software leaves it: an 8-bit TIFF whose tag 34472 holds the raw
        /// 16-bit map, every pixel set to rawValue, and a .csv of its metadata.
        /// </summary>
        public void AddMap(string name, string elementName, string detector, int width, int height, ushort rawValue, string rightColor = "FF0000") {
            var raw = new byte[width * height * 2];
            for (int i = 0; i < raw.Length; i += 2)
                BitConverter.GetBytes(rawValue).CopyTo(raw, i);

            var parentExtender = Tiff.SetTagExtender(tiff => tiff.MergeFieldInfo(
                new[] { new TiffFieldInfo(RawImageTag, -1, -1, TiffType.UNDEFINED, FieldBit.Custom, true, true, "RawImage") }, 1));
            try {
                using (var tiff = Tiff.Open(Path.Combine(Folder, name + ".tif"), "w")) {
                    tiff.SetField(TiffTag.IMAGEWIDTH, width);
                    tiff.SetField(TiffTag.IMAGELENGTH, height);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    tiff.SetField(TiffTag.ROWSPERSTRIP, height);
                    tiff.SetField(RawImageTag, raw.Length, raw);
                    for (int row = 0; row < height; row++)
                        tiff.WriteScanline(new byte[width], row);
                }
            }
            finally {
                Tiff.SetTagExtender(parentExtender);
            }

            File.WriteAllLines(Path.Combine(Folder, name + ".csv"), new[] {
                "ElementName," + elementName, "Detector," + detector, "Magnification,1000.5", "NumberOfFrames,3",
                "QuantificationMode,Counts", "RightColor," + rightColor });
        }

        private const TiffTag RawImageTag = (TiffTag)34472;

        public string PortalLog => File.ReadAllText(Path.Combine(Folder, "TEPortal.log"));

        /// <summary>Ends the plug-in's services first, so that none of them is still using the folder.</summary>
        public void Dispose() {
            FenvazaServices.Dispose();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }

    /// <summary>Test helper: the host's logger, keeping what it is given.</summary>
    internal class RecordingLogger : IApplicationLogger
    {
        private readonly List<string> messages = new List<string>();
        private readonly List<string> errors = new List<string>();

        /// <summary>Copies, since the connection check also logs from a timer thread.</summary>
        public List<string> Messages { get { lock (messages) return new List<string>(messages); } }
        public List<string> Errors { get { lock (errors) return new List<string>(errors); } }

        public void Log(string message) {
            lock (messages) messages.Add(message);
        }

        public void LogError(string message, Exception exception) {
            lock (errors) errors.Add(message);
        }
    }
}
