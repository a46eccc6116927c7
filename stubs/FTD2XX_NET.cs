// Stand-in for FTD2XX_NET (the managed wrapper of the FTDI USB serial adapter driver), which NuGet
// here does not serve. This is not that library and talks to no driver: it reports no adapter
// (0 devices) and FT_OK.
namespace FTD2XX_NET
{
    /// <summary>An FTDI driver handle; this one always finds no device.</summary>
    public class FTDI
    {
        /// <summary>Result of a driver call.</summary>
        public enum FT_STATUS
        {
            FT_OK,
        }

        /// <summary>One attached adapter, as GetDeviceList fills it in.</summary>
        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
            public string Description;
        }

        /// <summary>Counts the attached adapters: always 0 here.</summary>
        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 0;
            return FT_STATUS.FT_OK;
        }

        /// <summary>Fills the list with the attached adapters: none here, so the list is left as it is.</summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist) => FT_STATUS.FT_OK;
    }
}
