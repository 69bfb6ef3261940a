using System;
using System.Collections.Generic;

namespace SmartConverterPro
{
    /// <summary>
    /// Implemented by whoever started a metadata finder; the finders report through it.
    /// </summary>
    public interface MetadataCallback
    {
        void metadataReceived(Dictionary<String, Object> meta);
        void metadataSearchResultsReceived(Dictionary<String, Object> meta);
        void metadataPosterDownloadFinished();
    }
}
