/*
 * Formats quantities for list cells and sets each quantity label's left margin from the size of
 * the number, with smaller numbers getting larger margins. QtyLabelAdjustment and
 * AdjustQtyLabelAfterPicking both fall back to
 * SetThicknessOfQtyLabelUnderTenThousandBeforeComplete for the smallest values.
 * CheckIfItemHasOneLocation counts matching rows in the static item lists of the customer-order
 * and transfer-order picking pages.
 */
using System;
using Pelviria.Elements;
using Pelviria.Rest;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Pelviria.Classes
{
    public static class QuantityLabelUtility
    {
        public static string QtyLabelAdjustment(DataListCellLabel QtyLabel, double qty)
        {
            string[] formats = { "1e0", "1e1", "1e2", "1e3", "1e4", "1e5", "1e6", "1e7", "1e8", "1e9", "1e10", "1e11", "1e12", "1e13", "1e14", "1e15", "1e16","1e17"};
            double higherNumber = -1d;
            int x;
            // Each pass divides qty by the next power of ten, but only the first four passes can
            // return. Passes 0 to 2 return qty unchanged once it is below 10, 100 or 1000: 50
            // returns at pass 1 with a margin of 30. Pass 3 covers 1000 up to just under a million
            // and truncates to thousands: 2500 gives "2K+" and a margin of 10. Negative values and
            // values of a million or more fall through and return a dash.
            for (x = 0; x < formats.Length -1; x++)
            {
                try
                {
                    higherNumber = double.Parse(formats[x]);
                }
                catch (Exception){
                }
                var divider = qty / higherNumber;
                if (higherNumber != -1 && x < 3)
                {
                    if (divider < 10 && divider >= 0)
                    {
                        SetThicknessOfQtyLabelUnderTenThousandBeforeComplete(QtyLabel, qty);


                        return qty.ToString();
                    }

                }
                else if (higherNumber != -1 && x == 3 && (divider < 1000 && divider >= 1))
                {
                    QtyLabel.Margin = new Thickness(10, 0, 0, 0);

                    return Math.Truncate(divider).ToString() + "K+";
                }
            }
            return "-";
        }
        /// <summary>
        /// Margins step down with magnitude: 35 below 10 (negatives included), 30 below 100, and 20
        /// for anything larger.
        /// </summary>
        public static void SetThicknessOfQtyLabelUnderTenThousandBeforeComplete(DataListCellLabel QtyLabel,double value)
        {
            if (value < 10)
            {

                QtyLabel.Margin = new Thickness(35, 0, 0, 0);
            }
            else if (value < 100)
            {

                QtyLabel.Margin = new Thickness(30, 0, 0, 0);
            }
            else if (value < 1000)
            {

                QtyLabel.Margin = new Thickness(20, 0, 0, 0);
            }
            else
            {

                QtyLabel.Margin = new Thickness(20, 0, 0, 0);
            }
        }
        /// <summary>
        /// The margin is chosen by the band pickQty falls in, then reduced when qty reaches that
        /// band's upper bound: pickQty 50 with qty 150 gives 18 instead of 20. A pickQty below 10,
        /// or of a million or more, falls back to the margin for qty alone.
        /// </summary>
        public static void AdjustQtyLabelAfterPicking(DataListCellLabel QtyLabel, double pickQty, double qty)
        {
            if (pickQty < 100 && pickQty >= 10)
            {
                QtyLabel.Margin = new Thickness(20, 0, 0, 0);
                if (qty >= 100)
                {
                    QtyLabel.Margin = new Thickness(18, 0, 0, 0);
                }
            }
            else if (pickQty < 1000 && pickQty >= 10)
            {
                QtyLabel.Margin = new Thickness(10, 0, 0, 0);
                if (qty >= 1000)
                {
                    QtyLabel.Margin = new Thickness(8, 0, 0, 0);
                }
            }
            else if (pickQty < 100000 && pickQty >= 10)
            {
                QtyLabel.Margin = new Thickness(0, 0, 0, 0);
                if (qty >= 100000)
                {
                    QtyLabel.Margin = new Thickness(-5, 0, 0, 0);
                }
            }
            else if (pickQty < 1000000 && pickQty >= 10)
            {
                QtyLabel.Margin = new Thickness(-10, 0, 0, 0);
            }
            else
            {
                SetThicknessOfQtyLabelUnderTenThousandBeforeComplete(QtyLabel, qty);

            }
        }
        /// <summary>
        /// Counts the rows whose item master id equals the allocation's, in the customer-order list
        /// or, if no customer allocation is given, in the transfer-order list; with both arguments
        /// null it returns 0.
        /// </summary>
        public static int CheckIfItemHasOneLocation(CustomerOrderItemAllocation customerOrderItemAllocation = null, TransferOrderItemAllocation transferOrderItemAllocation = null)
        {
            int x = 0;
            if (customerOrderItemAllocation != null)
            {
                foreach (var item in PickCOPage.CustomerOrderItemList._Items)
                {
                    if (item.ItemMaster.IMasterId == customerOrderItemAllocation.ItemMaster.IMasterId)
                    {
                        x++;
                    }
                }
            }
            else if (transferOrderItemAllocation != null)
            {
                foreach (var item in PickTOPage.TransferOrderItemList._Items)
                {
                    if (item.ItemMaster.IMasterId == transferOrderItemAllocation.ItemMaster.IMasterId)
                    {
                        x++;
                    }
                }
            }
            return x;
        }
    }
}
