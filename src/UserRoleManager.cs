/*
 * Decides whether a user's roles allow each app feature: receiving, changing warehouse,
 * authorizing adjustments, viewing inventory, picking, stock taking and transfers. Most checks
 * take a role count and a role-name array, scan the first numOfRoles entries and return true at
 * the first name in that feature's allowed set. Every name-based check accepts Administrator, and
 * CheckTransferRole accepts the ADMIN code. CheckPickerRole loads the roles itself for
 * App.LoggedInUser, so a user must be logged in before it is called.
 */
using System;
using System.Collections.Generic;
using Pelviria.Data;

namespace Pelviria
{
    public static class UserRoleManager
    {
        //Pelviria User Roles
        public const string Receiver = "Receiver";
        public const string Picker = "Picker";
        /// <summary>
        /// Role names are compared with case-sensitive string equality, so each value must match
        /// the stored role name exactly, spaces included: "Stock Taker" matches, but "StockTaker"
        /// or "stock taker" does not.
        /// </summary>
        public const string StockTaker = "Stock Taker";
        public const string ViewInventory = "View Inventory";
        public const string Allocater = "Allocator";
        public const string Buyer = "Buyer";
        public const string Customer = "Customer";
        public const string Administrator = "Administrator";
        public const string Putaway = "Putaway";
        public const string ChangeWarehouse = "Change Warehouse";
        public const string WarehouseManager = "Warehouse Manager";
        public const string OperationalGroup = "Operational Group";
        public const string AuthorizesAdjustments = "Authorizes Adjustments";
        /// <summary>
        /// These two are role codes, matched against Roles.rolecode by CheckTransferRole, not
        /// against the role names above.
        /// </summary>
        public const string TransferRoleCode = "TRANSFER";
        public const string AdminRoleCode = "ADMIN";


        /// <summary>
        /// Only the first numOfRoles entries are read. For example, with roles {"Picker",
        /// "Receiver"}, a count of 2 returns true at i = 1, but a count of 1 returns false. A count
        /// of zero or less returns false, and a count larger than the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static Boolean CheckReceiveRole(int numOfRoles, string[] roles)
        {
            for (int i = 0; i < numOfRoles; i++)
            {
                if (roles[i] == Administrator)
                {
                    return true;
                }
                else if (roles[i] == OperationalGroup)
                {
                    return true;
                }
                else if (roles[i] == WarehouseManager)
                {
                    return true;
                }
                else if (roles[i] == Receiver)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only Administrator or Change Warehouse pass, so a Warehouse Manager without one of those
        /// roles cannot switch warehouse.
        /// </summary>
        public static Boolean CheckChangeWarehouse(int numbOfRoles, string[] roles)
        {
            for (int i = 0; i < numbOfRoles; i++)
            {
                if (roles[i] == Administrator)
                {
                    return true;
                }
                else if (roles[i] == ChangeWarehouse)
                {
                    return true;
                }
            }
            return false;
        }
        public static Boolean CheckAuthorizeAdjustmentsRole(int numbOfRoles, string[] roles)
        {
            for (int i = 0; i < numbOfRoles; i++)
            {
                if (roles[i] == Administrator)
                {
                    return true;
                }
                else if (roles[i] == AuthorizesAdjustments)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// This is the broadest check, with eleven accepted roles including Customer and Buyer.
        /// Receiver and Change Warehouse are the only defined role names that do not grant viewing
        /// on their own.
        /// </summary>
        public static Boolean CheckViewInventoryRole(int numOfRoles, string[] roles)
        {
            for (int i = 0; i < numOfRoles; i++)
            {
                if (roles[i] == Administrator)
                {
                    return true;
                }
                else if (roles[i] == OperationalGroup)
                {
                    return true;
                }
                else if (roles[i] == WarehouseManager)
                {
                    return true;
                }
                else if (roles[i] == AuthorizesAdjustments)
                {
                    return true;
                }
                else if (roles[i] == StockTaker)
                {
                    return true;
                }
                else if (roles[i] == ViewInventory)
                {
                    return true;
                }
                else if (roles[i] == Allocater)
                {
                    return true;
                }
                else if (roles[i] == Picker)
                {
                    return true;
                }
                else if (roles[i] == Buyer)
                {
                    return true;
                }
                else if (roles[i] == Customer)
                {
                    return true;
                }
                else if (roles[i] == Putaway)
                {
                    return true;
                }
            }
            return false;
        }

        public static Boolean CheckPickerRole()
        {

            // The roles and their count come from two separate data calls on every invocation. The
            // loop relies on the count not exceeding the array length.
            String[] roles = Data.UserDataAccess.GetUserRoles(App.LoggedInUser.userid);
            int numOfRoles = Data.UserDataAccess.GetNumberOfUserRoles(App.LoggedInUser.userid);
            for (int i = 0; i < numOfRoles; i++)
            {
                if (roles[i] == Administrator)
                {
                    return true;
                }
                else if (roles[i] == OperationalGroup)
                {
                    return true;
                }
                else if (roles[i] == WarehouseManager)
                {
                    return true;
                }
                else if (roles[i] == Picker)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Authorizes Adjustments also grants stock taking here, in addition to the operational and
        /// manager roles.
        /// </summary>
        public static Boolean CheckStockTakerRole(int numOfRoles, string[] roles)
        {
            for (int i = 0; i < numOfRoles; i++)
            {
                if (roles[i] == Administrator)
                {
                    return true;
                }
                else if (roles[i] == OperationalGroup)
                {
                    return true;
                }
                else if (roles[i] == WarehouseManager)
                {
                    return true;
                }
                else if (roles[i] == AuthorizesAdjustments)
                {
                    return true;
                }
                else if (roles[i] == StockTaker)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if any entry has the TRANSFER or ADMIN code. An empty list gives false, and
        /// a null list throws NullReferenceException.
        /// </summary>
        public static Boolean CheckTransferRole(List<Roles> rolecodes)
        { return rolecodes.FindAll(r => (r.rolecode == TransferRoleCode || r.rolecode == AdminRoleCode)).Count > 0; }
    }
}
