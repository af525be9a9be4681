using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;


namespace Pelviria
{
	/// <summary>
	/// Decides and applies the iOS safe-area setting for a page, based on the device model reported
	/// by Xamarin.Essentials.
	/// </summary>
	public static class IPhoneManager
    {

        /// <summary>
        /// Returns true unless the model matches an entry of the not-needed list exactly; unknown
        /// models get the offset.
        /// </summary>
        public static Boolean GetSafeZoneNeeded()
        {
            //This checks if the current device is in the list of iPhones that dont need the offset
            //if it is then return false as it wont need an offset
            if (!string.IsNullOrEmpty(IPhoneModelNames.SafeAreaNotNeededList.Find(model => model.Equals(DeviceInfo.Model))))
            {
                return false;
            }
            return true;
        }

        public static void SetSafeZoneArea(Xamarin.Forms.Page currentPage)
        {
            //Sets the Safe area to true as well as remove offset
            currentPage.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }


    }
}
