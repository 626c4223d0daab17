/*
 * One acquired image stored in a dataset's results. It holds the image path, the owning channel's
 * Id, descriptive metadata, the acquisition parameters and extra files such as the original image.
 * A hash over some of these fields gives a short identifying string.
 */
using Fenvaza.Interface.v1.Dataset;
using Fenvaza.Interface.v1.Dataset.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel.ResultsModel
{
    public class ImageResult : IImageResult
    {
        public IAcquisitionParameters AcquisitionParameters { get; set; } = new AcquisitionParameters();
        public List<ResultFile> ExtraFiles { get; set; } = new List<ResultFile>();

        public Guid Id { get; set; }
        public Guid ChannelId { get; set; }
        public string ImagePath { get; set; }
        public Dictionary<string, object> Metadata { get; set; }

        /// <summary>
        /// Each read computes the MD5 of the UTF-8 concatenation of ImagePath, Metadata, ChannelId
        /// and Id, Base64-encoded. Dictionary does not override ToString, so the metadata adds only
        /// its type name, and changes to its entries do not change the hash.
        /// </summary>
        public string ResultHash
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    md5.ComputeHash(Encoding.UTF8.GetBytes(this.ImagePath + this.Metadata + this.ChannelId + this.Id));
                    return Convert.ToBase64String(md5.Hash);
                }
            }
        }

        /// <summary>
        /// Builds a new list on each call, so changes made to it do not reach ExtraFiles.
        /// </summary>
        List<IResultFile> IImageResult.ExtraFiles => this.ExtraFiles.OfType<IResultFile>().ToList();


    }
}
