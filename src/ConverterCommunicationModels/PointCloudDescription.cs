using System;
using System.Collections.Generic;

namespace ConverterCommunicationModels
{
    /// <summary>
    /// info.json, written beside a converted point cloud.
    /// </summary>
    public class PointCloudDescription
    {
        public int Version { get; set; }
        public string Name { get; set; }
        public List<string> InputFiles { get; set; }
        public DateTime ConversionStart { get; set; }
        public DateTime ConversionEnd { get; set; }
    }
}
