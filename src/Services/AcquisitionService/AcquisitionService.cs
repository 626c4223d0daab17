/*
 * Runs an SI acquisition through the portal selection service and turns the saved maps into 16-bit
 * images of one common size. Acquire sets the base name, switches on map overlays, starts the
 * acquisition, polls until it ends, then has the maps saved to a new temporary folder. Each TIFF
 * there is read with a CSV of the same name that holds key/value metadata. Maps named Grey are
 * skipped. The rest have their raw 16-bit image taken from a private TIFF tag and resized to the
 * largest width and height found. IsAcquiring stays true for the whole run, including when a step
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BitMiracle.LibTiff.Classic;
using Fenvaza.Interface.v1.Exceptions;
using Fenvaza.Pathfinder.FenvazaModel.DatasetModel.AcquisitionReporterModel;
using Fenvaza.Pathfinder.Services.AcquisitionService.Acquisition;
using Fenvaza.Pathfinder.Services.LoggingService;
using Fenvaza.Pathfinder.Services.PortalSelectionService;
using OpenCvSharp;
using Size = OpenCvSharp.Size;

namespace Fenvaza.Pathfinder.Services.AcquisitionService
{
    public class AcquisitionService : IAcquisitionService
    {
        /// <summary>
        /// Private TIFF tag whose value carries the unprocessed pixel data that
        /// GetImageInPrivateMetadata reads.
        /// </summary>
        private const TiffTag RawImageTag = (TiffTag)34472;

        /// <summary>
        /// Resolved from the service registry on every access rather than cached.
        /// </summary>
        private IPortalSelectionService portalSelectionService => FenvazaServices.GetService<IPortalSelectionService>();

        private string ImageTransferDirectoryBase => Path.Combine(Path.GetTempPath(), "PathFinderFenvaza");

        /// <summary>
        /// Picks a folder name beside the temporary directory base that does not exist yet; a
        /// candidate that already exists is replaced by a new random one until a free name turns
        /// up.
        /// </summary>
        private string GetNextFreeTransferDirectory()
        {
            var directory = GenerateNewDirectoryName();

            while (Directory.Exists(directory))
                directory = GenerateNewDirectoryName();

            return directory;
        }

        private string GenerateNewDirectoryName()
        {
            // Uses the first 5 characters of a new GUID, for example "PathFinderFenvaza_3f2a9", so
            // names can clash, hence the retry loop.
            return ImageTransferDirectoryBase + "_" + Guid.NewGuid().ToString().Substring(0, 5);
        }

        /// <summary>
        /// Must be set before Acquire, which writes its Description; a null reporter throws after
        /// the base name and overlays have already been set.
        /// </summary>
        public AcquisitionReporter Reporter { get; set; }

        public AcquisitionResults Acquire()
        {
            try
            {
                // Set first so Detector's periodic check skips connection handling while the
                // acquisition runs; the finally block clears it even when a step throws.
                IsAcquiring = true;

                string basename = "fenvaza";

                Log.Info($"Setting the basename to '{basename}'");
                // Each portal call returns a status code that is compared with NoError; any other
                // code aborts the acquisition with an exception.
                if (portalSelectionService.SetBaseName(basename) != portalSelectionService.NoError)
                    throw new FenvazaException("Error - could not set the basename");

                TurnOnOverlays();

                Reporter.Description = "Acquiring";
                // The overlay parameter is set before the start, and results are collected only
                // after the wait has confirmed a successful end.
                if (portalSelectionService.StartSIAcq() != portalSelectionService.NoError)
                    throw new FenvazaException("Error - could not start SI");

                WaitForAcquisitionFinish();

                return GetResults();
            }
            finally
            {
                IsAcquiring = false;
            }
        }

        public bool IsAcquiring { get; private set; }

        private AcquisitionResults GetResults()
        {
            var acquisitionResults = new AcquisitionResults();

            var imageTransferDirectory = GetNextFreeTransferDirectory();

            Log.Info($"Retrieving overlay images to folder {imageTransferDirectory}");

            SaveAcquiredMaps(imageTransferDirectory);

            // ToList takes a snapshot before any conversion, so the " 16UC1" files that
            // ConvertImage writes into the same folder are not picked up as inputs.
            var imagePaths = Directory.EnumerateFiles(imageTransferDirectory, "*.tif").ToList();
            if (!imagePaths.Any())
                throw new FenvazaException("Error - No files transferred to " + ImageTransferDirectoryBase);

            Log.Info($"Received {imagePaths.Count} images");

            // The common size is found from all maps before any of them is converted.
            var outputSize = GetMaximalImageResolution(imagePaths);

            foreach (var receivedImage in imagePaths)
            {
                var metadata = ReadMetadata(receivedImage);

                // Grey maps are left out of the results; a map whose metadata lacks ElementName is
                // still processed, and ProcessReceivedImage then throws on the missing key.
                if (metadata.TryGetValue("ElementName", out string elementName) && elementName.Equals("Grey"))
                    continue;
                
                var processedResult = ProcessReceivedImage(receivedImage, outputSize);
                acquisitionResults.Results.Add(processedResult);
            }

            return acquisitionResults;
        }

        /// <summary>
        /// Reads every image and takes the largest width and the largest height independently, so
        /// 512x384 and 256x512 give 512x512, a size neither input has. An empty list would give
        /// 0x0, but GetResults throws before reaching this.
        /// </summary>
        private Size GetMaximalImageResolution(List<string> imagePaths)
        {
            Log.Info("Looking for maximal returned size...");
            var outputSize = imagePaths
                .Select(imagePath => { using (var image = Cv2.ImRead(imagePath, ImreadModes.Color)) return image.Size(); })
                .Aggregate(new Size(0, 0), (a, b) => new Size(a.Width > b.Width ? a.Width : b.Width, a.Height > b.Height ? a.Height : b.Height));

            Log.Info($"Maximum size is {outputSize.Width}x{outputSize.Height}");
            return outputSize;
        }

        /// <summary>
        /// Reads the CSV that shares the image's name, so "map.tif" uses "map.csv". Each line is
        /// split on commas and spaces with empty parts dropped; the first part is the key and the
        /// second the value, so "Magnification, 2500" maps Magnification to 2500. Further words are
        /// dropped, a line with fewer than two parts throws, and a repeated key makes ToDictionary
        /// throw.
        /// </summary>
        private Dictionary<string, string> ReadMetadata(string receivedImage)
        {
            return File.ReadLines(Path.ChangeExtension(receivedImage, "csv"))
                .Select(line => line.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .ToDictionary(line => line[0], line => line[1]);
        }

        private AcquisitionResult ProcessReceivedImage(string receivedImage, Size outputSize)
        {
            Log.Info("Processing " + receivedImage + "...");

            // The metadata is read a second time here, after GetResults read it for the Grey
            // check.
            var metadata = ReadMetadata(receivedImage);

            // Passes true, so the pixels come from the private TIFF tag rather than from the
            // visible image.
            var outputFile = ConvertImage(receivedImage, outputSize, true);
            
            return new AcquisitionResult
            {
                ImageFile = outputFile,
                OriginalImageFile = receivedImage,

                Detector = metadata["Detector"],
                ElementName = metadata["ElementName"] == "<none>" ? "Electron image" : metadata["ElementName"],
                Magnification = double.Parse(metadata["Magnification"], CultureInfo.InvariantCulture),
                NumberOfFrames = int.Parse(metadata["NumberOfFrames"]),
                QuantificationMode = metadata["QuantificationMode"],
                Color = Color.FromArgb(
                    int.Parse(metadata["RightColor"].Substring(0, 2), NumberStyles.HexNumber),
                    int.Parse(metadata["RightColor"].Substring(2, 2), NumberStyles.HexNumber),
                    int.Parse(metadata["RightColor"].Substring(4, 2), NumberStyles.HexNumber)),
            };
        }

        /// <summary>
        /// Clears any folder already at this path, recreates it empty and asks the portal to write
        /// the map files into it.
        /// </summary>
        private void SaveAcquiredMaps(string imageTransferDirectory)
        {
            if (Directory.Exists(imageTransferDirectory))
            {
                Log.Info("Folder " + imageTransferDirectory + " exists. Deleting with content");
                Directory.Delete(imageTransferDirectory, true);
            }

            Log.Info("Create folder " + imageTransferDirectory);
            Directory.CreateDirectory(imageTransferDirectory);

            if (portalSelectionService.SaveMapFiles(imageTransferDirectory) != portalSelectionService.NoError)
                throw new FenvazaException("Error - SaveMapFiles");
        }
        
        /// <summary>
        /// Writes the converted image beside the source with " 16UC1" added to its name, so
        /// "map.tif" becomes "map 16UC1.tif"; FileMode.CreateNew makes the write throw if that file
        /// already exists.
        /// </summary>
        private string ConvertImage(string imagePath, Size outputSize, bool extractPrivateMetadataImage)
        {
            var directory = Path.GetDirectoryName(imagePath);
            var extension = Path.GetExtension(imagePath);
            var filename = Path.GetFileNameWithoutExtension(imagePath);
            var outputImagePath = Path.Combine(directory, filename + " 16UC1" + extension);

            Log.Info("Converting image " + imagePath);

            Mat image;
            if (extractPrivateMetadataImage)
            {
                image = GetImageInPrivateMetadata(imagePath);
            }
            else
            {
                image = GetImageIn16UC1(imagePath);
            }

            Log.Info($"Resizing image from {image.Width}x{image.Height} to {outputSize.Width}x{outputSize.Height}");
            // The using block disposes the source Mat, whichever branch created it.
            using (image)
            using (var resizedImage = new Mat(outputSize.Width, outputSize.Height, MatType.CV_16UC1))
            {
                // Maps smaller than the common size are enlarged to it, and larger ones are shrunk
                // with area interpolation.
                Cv2.Resize(image, resizedImage, outputSize, interpolation: InterpolationFlags.Area);

                using (var outputStream = new FileStream(outputImagePath, FileMode.CreateNew))
                {
                    resizedImage.WriteToStream(outputStream, ".tif");
                    Log.Info("Processed image saved at " + outputImagePath);
                }
            }

            return outputImagePath;
        }

        /// <summary>
        /// Loads the image as stored; when Depth() is not 16 it converts the pixels to 16-bit
        /// unsigned, disposes the loaded Mat and returns the converted one.
        /// </summary>
        private static Mat GetImageIn16UC1(string imagePath)
        {
            Log.Info("Plain image with no private metadata image in it ");
            var image = Cv2.ImRead(imagePath, ImreadModes.Unchanged);
            
            if (image.Depth() != 16)
            {
                Log.Info("Converting to 16bit...");
                Mat image16Bit = new Mat(image.Width, image.Height, MatType.CV_16UC1);
                image.ConvertTo(image16Bit, MatType.CV_16UC1);
                image.Dispose();
                image = image16Bit;
            }
            
            return image;
        }

        /// <summary>
        /// Reads the private tag through LibTiff and throws when the tag is absent. Element 1 of
        /// the field holds the bytes, which are read as height rows of width 16-bit unsigned
        /// pixels, using the TIFF's own width and length tags.
        /// </summary>
        private static Mat GetImageInPrivateMetadata(string imagePath)
        {
            Mat image;

            Log.Info("Extracting private metadata image from image");
            
            using (var tiff = Tiff.Open(imagePath, "r"))
            {
                Log.Info("Image loaded. Looking for raw image in metadata...");
                var rawTiffImage = tiff.GetField(RawImageTag);
                if (rawTiffImage == null)
                    throw new FenvazaException("No raw image in metadata");

                Log.Info("Extracting raw image from tiff metadata...");
                var rawImage = rawTiffImage[1].ToByteArray();

                Log.Info("Extracting image size from tiff metadata...");
                var width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                var height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                Log.Info($"Image size is {width}x{height}");

                image = Mat.FromPixelData(height, width, MatType.CV_16UC1, rawImage);
            }

            return image;
        }

        /// <summary>
        /// Polls once a second for as long as SIAcqRunning reports non-zero, then reads the
        /// completion status. It throws if the acquisition is still reported as running, if the
        /// termination state is unsuccessful or if the run was aborted.
        /// </summary>
        private void WaitForAcquisitionFinish()
        {

            Log.Info("Waiting for the SI acquisition to complete...");
            int acquiring;
            do
            {
                // The sleep comes before each poll, so even a run that has already finished costs
                // at least one second.
                Thread.Sleep(1000);

                if (portalSelectionService.SIAcqRunning(out acquiring) != portalSelectionService.NoError)
                    throw new FenvazaException("Error - could not SIAcqRunning");
            } while (acquiring != 0);

            Log.Info("SI acquisition finished");

            // The acquiring variable is reused here to hold the flag reported after the run.
            portalSelectionService.GetCompletedAcqStatus(out acquiring, out int terminationState, out int howTerminated);
            if (acquiring != 0)
                throw new FenvazaException("Error - GetCompletedAcqStatus - acquiring is TRUE post acquisition");

            if (portalSelectionService.TerminationStateUnsuccessful == terminationState)
                throw new FenvazaException("Error - GetCompletedAcqStatus - nTerminationState is TerminationStateUnsuccessful");

            if (portalSelectionService.HowTerminatedAborted == howTerminated)
                throw new FenvazaException("Error - GetCompletedAcqStatus - nHowTerminated is HowTerminatedAborted");
        }

        /// <summary>
        /// Retrieves the SI parameter set, sets SIOverlayMapsOnGrey to 1 and loads the set back;
        /// each step must report NoError, or an exception stops the acquisition.
        /// </summary>
        private void TurnOnOverlays()
        {
            Log.Info("TurnOnOverlays...");

            if (portalSelectionService.RetrieveSIParameters() != portalSelectionService.NoError)
                throw new FenvazaException("Error - could not RetrieveSIParameters");

            if (portalSelectionService.SetSIParameter(portalSelectionService.SIOverlayMapsOnGrey, 1) != portalSelectionService.NoError)
                throw new FenvazaException("Error - could not set SIOverlayMapsOnGrey");

            if (portalSelectionService.LoadSIParameters() != portalSelectionService.NoError)
                throw new FenvazaException("Error - could not LoadSIParameters");
        }
    }
}
