/*
 * Reads item master records from the reference database: full lists, lookups by id, by SKU, by UPC
 * or by either code, and the image for an item. GetAllSkusAndUpcsToLower uses SetItemMaster to
 * build pairs of copies, one with lower-cased SKU and UPC for comparing against input and one
 * unchanged. Most queries run inside lock (locker). The list-returning lookups give an empty list
 * when nothing matches, while the image lookups give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelviria.Rest;

namespace Pelviria.Data
{
    /// <summary>
    /// Pairs a lower-cased copy of an item master with an unchanged copy of the same row.
    /// </summary>
    public class ItemMasterContainer
    {
        public ItemMaster ItemMasterToLower { get; set; }
        public ItemMaster Original { get; set; }
    }
    public class ItemMasterDataAccess : ReferenceDataAccess
    {
        public static List<ItemMaster> GetItemMasters()
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>("select * from itemmaster");
            }
        }

        public static ItemMaster GetItemMasterById(int itemmasterId)
        {
            lock (locker)
            {
                return ReferenceConn.Get<ItemMaster>(itemmasterId);
            }
        }

        /// <summary>
        /// Matches code against either SKU or UPC with a plain =, without the COLLATE NOCASE that
        /// the SKU and UPC lookups use, so one code can return rows matched through either column.
        /// </summary>
        public static List<ItemMaster> GetItemMasterByCode(string code)
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>("select * from itemmaster where imastersku = ? OR imasterupc = ? ", code, code);
            }
        }

        /// <summary>
        /// Copies the listed properties from original into newItem. Properties not assigned here,
        /// such as userfield1 to userfield5, keep their defaults in the copy.
        /// </summary>
        private static void SetItemMaster(ItemMaster newItem, ItemMaster original)
        {
            newItem.active = original.active;
            newItem.clientid = original.clientid;
            newItem.imastercategory = original.imastercategory;
            newItem.imasterdesc = original.imasterdesc;
            newItem.imastereconorder = original.imastereconorder;
            newItem.imasterid = original.imasterid;
            newItem.imasterimage = original.imasterimage;
            newItem.imasterkit = original.imasterkit;
            newItem.imasterleadtime = original.imasterleadtime;
            newItem.imasterprice = original.imasterprice;
            newItem.imastersku = original.imastersku;
            newItem.imasteruom = original.imasteruom;
            newItem.imasterupc = original.imasterupc;
            newItem.imasterweight = original.imasterweight;
            newItem.leakageriskid = original.leakageriskid;
            newItem.minccfrequencyid = original.minccfrequencyid;
            newItem.perishable = original.perishable;
            newItem.serialized = original.serialized;
            newItem.tracklot = original.tracklot;
        }

        /// <summary>
        /// Reads every item master and returns one container per row. Both copies are fresh
        /// objects, so lower-casing one leaves Original untouched. A row with a null SKU or UPC
        /// makes ToLower throw NullReferenceException. ToLower uses the current culture; for
        /// example, SKU "AB-12X" becomes "ab-12x".
        /// </summary>
        public static List<ItemMasterContainer> GetAllSkusAndUpcsToLower()
        {
            var itemMasterLowerList = new List<ItemMasterContainer>();
            lock (locker)
            {
                foreach(var itemmaster in ReferenceConn.Query<ItemMaster>("select * from itemmaster"))
                {
                    var innerContainer = new ItemMasterContainer();

                    var original = new ItemMaster();
                    SetItemMaster(original, itemmaster);

                    var itemmasterLower = new ItemMaster();
                    SetItemMaster(itemmasterLower, itemmaster);

                    innerContainer.Original = original;

                    itemmasterLower.imastersku = itemmasterLower.imastersku.ToLower();
                    itemmasterLower.imasterupc = itemmasterLower.imasterupc.ToLower();

                    innerContainer.ItemMasterToLower = itemmasterLower;
                    itemMasterLowerList.Add(innerContainer);
                }
                return itemMasterLowerList;
            }
        }

        /// <summary>
        /// COLLATE NOCASE makes the comparison ignore case for ASCII letters only, so "ab12" finds
        /// a row stored as "AB12".
        /// </summary>
        public static List<ItemMaster> GetItemMasterBySKU(string code)
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>("select * from itemmaster where imastersku = ? COLLATE NOCASE", code);
            }
        }

        public static List<ItemMaster> GetItemMasterByUPC(string code)
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>("select * from itemmaster where imasterupc = ? COLLATE NOCASE", code);
            }
        }

        /// <summary>
        /// Selects only the image column for rows whose SKU or UPC equals code and returns the
        /// first row's image, or null when none match. Other properties of the fetched objects stay
        /// at their defaults.
        /// </summary>
        public static string GetItemImageBySku(string code)
        {
            var result = ReferenceConn.Query<ItemMaster>("select imasterimage from itemmaster where imastersku = ? OR imasterupc = ?", code, code);

            var size = result.Count;

            if (result != null && size > 0)
            {
                string[] foundItemImage = new string[size];
                int i = 0;
                foreach (var item in result)
                {
                    foundItemImage[i] = item.imasterimage;
                    i++;
                }

                return foundItemImage[0];
            }

            return null;
        }

        /// <summary>
        /// Returns null when no row has this imasterid; otherwise returns an image string read from
        /// the matched rows.
        /// </summary>
        public static string GetItemImageById(int itemmasterid)
        {
            var result = ItemImageQuery(itemmasterid);

            var size = result.Count;

            if (result != null && size > 0)
            {
                string[] foundItemImage = new string[size];
                for (int i = 0; i < size; i++)
                {
                    foreach (var item in result)
                    {
                        foundItemImage[i] = item.imasterimage;
                    }
                }

                return foundItemImage[0];
            }

            return null;
        }


        /// <summary>
        /// Only imasterimage is selected, so every other property of each returned ItemMaster keeps
        /// its default value.
        /// </summary>
        private static List<ItemMaster> ItemImageQuery(int itemmasterid)
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMaster>("select imasterimage from itemmaster where imasterid = ?", itemmasterid);
            }
        }
    }
}
