using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Pelviria.Data;
using Pelviria.Rest;
using Serial = Pelviria.Rest.Serial;

namespace Pelviria.Elements
{
    /// <summary>
    /// Serial entry for a pick: accepts scanned serials that are in the available list and not yet
    /// taken, up to the pick quantity.
    /// </summary>
    public class PickSerialLayout : SerialLayout
	{
        private double PickQuantity;
        private List<Serial> AvailableSerials;
        public ObservableList<SerialViewModelContainer> Serials;

        public PickSerialLayout(List<Serial> availableSerials, double pickQty, ObservableList<SerialViewModelContainer> serials)
        {
            Serials = serials;

            AvailableSerials = availableSerials;

            SerialListView.ItemsSource = Serials;
            SerialListView.ItemTemplate = new DataTemplate(typeof(SerialListCell));

            PickQuantity = pickQty;

            UpdateCount();
        }

        protected override void AddSerial()
        {
            // Trimming is skipped for null, and a null scan is treated as empty.
            if (!String.IsNullOrEmpty(SerialScan.Text)) SerialScan.Text = SerialScan.Text.Trim();

            string serialNo = (SerialScan.Text ?? "").ToUpper();

            //Clear Serial Scan textbox.
            SerialScan.Text = "";

            //Serial scan is empty or page lost focus.
            if (String.IsNullOrEmpty(serialNo) || Serials.Count == PickQuantity) return;


            //If serial number was already added, return.
            bool addSerial = true;
            foreach (SerialViewModelContainer svmc in Serials)
            {
                if (svmc.SVM.SerialNumber == serialNo)
                {
                    ResultLabel.Text = mAlreadyScanned;
                    addSerial = false;
                    break;
                }
            }

            //Serial was already added. No need to continue.
            if (!addSerial)
            {
                SerialScan.Focus();
                return;
            }

            // Matching is exact and case-sensitive against the upper-cased scan, so available
            // serials must be stored in upper case to match.
            Serial availableSerial = AvailableSerials.FirstOrDefault(Serial => Serial.SerialNumber == serialNo);
            if (availableSerial == null)
            {
                ResultLabel.Text = mSerialNotFound;
                SerialScan.Focus();
                return;
            }

            //Check if this serial number is still available to pick. (In case this Customer Order is still being picked from a different device and
            //has grabbed a serial number that this device also has).
            if (CustomerOrderPickDataAccess.IsSerialScanned(serialNo))
            {
                ResultLabel.Text = mAlreadyScanned;
                SerialScan.Focus();
                return;
            }

            if (TransferOrderPickDataAccess.IsSerialScanned(serialNo))
            {
                ResultLabel.Text = mAlreadyScanned;
                SerialScan.Focus();
                return;
            }

            SerialViewModel svm = new SerialViewModel(serialNo, new Command<string>(sn => RemoveSerial(sn)));
            // New scans go to the top of the list.
            Serials.Insert(0, new SerialViewModelContainer(serialNo, svm));

            UpdateCount();

            SerialScan.Focus();
        }

        protected override void RemoveSerial(string serialNo)
        {
            SerialViewModelContainer svm = null;
            //Remove from Seral Scan List.
            foreach (SerialViewModelContainer item in Serials)
            {
                if (item.SVM.SerialNumber == serialNo)
                {
                    svm = item;
                    break;
                }
            }

            // Removal goes through the serial's own command, so a miss here only happens if the
            // list changed meanwhile.
            if (svm != null) //Should never really be null
            {
                if (Serials.Remove(svm))
                {
                    UpdateCount();
                }
            }
        }

        private void UpdateCount()
        {
            // The mResults format receives the label, the scanned count and the pick quantity in
            // that order.
            ResultLabel.Text = String.Format(mResults, mSerialNumber, Serials.Count, PickQuantity);
            if (Serials.Count == PickQuantity) ResultLabel.Text += " " + mLimitReached;
        }
    }
}
