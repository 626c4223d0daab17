/*
 * A named file attached to an image result, such as the original image.
 */
using Fenvaza.Interface.v1.Dataset.Results;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel.ResultsModel
{
    public class ResultFile: IResultFile
    {
        public string Name { get; set; }
        public string File { get; set; }
    }
}
