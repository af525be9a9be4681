using System.Collections.Generic;

namespace Pelviria
{
    /// <summary>
    /// Model identifiers (as DeviceInfo.Model reports them) of the iPhones with a home button and
    /// no notch, which need no safe-area offset.
    /// </summary>
    public static class IPhoneModelNames
    {
        public static List<string> SafeAreaNotNeededList = new List<string>
        {
            "iPhone6,1", "iPhone6,2",                               // iPhone 5s
            "iPhone7,1", "iPhone7,2",                               // iPhone 6 Plus, 6
            "iPhone8,1", "iPhone8,2", "iPhone8,4",                  // iPhone 6s, 6s Plus, SE
            "iPhone9,1", "iPhone9,2", "iPhone9,3", "iPhone9,4",     // iPhone 7, 7 Plus
            "iPhone10,1", "iPhone10,2", "iPhone10,4", "iPhone10,5", // iPhone 8, 8 Plus
            "iPhone12,8", "iPhone14,6"                              // iPhone SE (2nd and 3rd generation)
        };
    }
}
