using System;

namespace Pegasus.Common.Constants
{
    public static class SystemConstants
    {
        private static readonly string DataRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).Replace('\\', '/') + "/HistoricalData/";

        /// <summary>The folder the viewer keeps its databases in; the open dialog starts there.</summary>
        public static readonly string NanoDropOneDataViewerDataStore = DataRoot + "ViewerDataStore/";

        /// <summary>The folder of the temporary copy of a loaded viewer database; forward slashes and a trailing '/'.</summary>
        public static readonly string NanoDropOneDataStoreTmpPath = DataRoot + "DataStoreTmp/";
    }
}
