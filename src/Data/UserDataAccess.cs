/*
 * Reads users and their roles from the core database. Roles come from a join of users, userrole
 * and roles, either as names only or as full role rows. Both role queries swallow exceptions and
 * return an empty list, and GetUserRoles turns an empty result into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelviria.Rest;

namespace Pelviria.Data
{
    public class UserDataAccess : CoreDataAccess
    {
        /// <summary>
        /// Any exception from Get, including no row with that key, ends in a null return.
        /// </summary>
        public static User GetUser(int userId)
        {
            lock (locker)
            {
                try
                {
                    return CoreConn.Get<User>(userId);
                }
                catch (Exception e)
                {
                    var msg = e.Message;
                }

                return null;
            }
        }

        /// <summary>
        /// Compares both values with the stored columns by exact match. First throws
        /// InvalidOperationException when no user matches, so callers must handle an exception, not
        /// a null.
        /// </summary>
        public static User GetUserByLoginCredentials(string username, string password)
        {
            lock (locker)
            {
                return CoreConn.Query<User>("select * from users where userloginname = ? and userpassword = ?", username, password).First();
            }
        }

        /// <summary>
        /// Returns the role names in query order; for example, two roles give a two-element array.
        /// A user with no roles, or a failed query, gives null rather than an empty array.
        /// </summary>
        public static string[] GetUserRoles(int userid)
        {
            var result = UserRoleJoinedQuery(userid);

            if (result != null && result.Count > 0)
            {
                string[] userRoles = new string[result.Count];
                int temp = 0;

                foreach (var role in result)
                {
                    userRoles[temp++] = role.rolename;
                }

                return userRoles;
            }

            return null;
        }

        public static List<Roles> GetRolesForUser(int userid)
        {
            return FullUserRoleQuery(userid);
        }

        /// <summary>
        /// Counts through the names-only query; a failed query gives 0 because the helper returns
        /// an empty list.
        /// </summary>
        public static int GetNumberOfUserRoles(int userid)
        {
            var result = UserRoleJoinedQuery(userid);

            if(result == null)
            {
                return 0;
            }

            return result.Count;
        }

        /// <summary>
        /// Selects only rolename, so every other Roles property stays at its default.
        /// </summary>
        private static List<Roles> UserRoleJoinedQuery(int userid)
        {
            var resultList = new List<Roles>();
            lock (locker)
            {
                try
                {
                    resultList = CoreConn.Query<Roles>("select roles.rolename from users inner join userrole on userrole.userid = users.userid inner join roles on roles.roleid = userrole.roleid where users.userid = ?", userid);
                }
                catch (Exception e)
                {

                }

                return resultList;
            }
        }

        private static List<Roles> FullUserRoleQuery(int userid)
        {
            var resultList = new List<Roles>();
            lock (locker)
            {
                try
                {
                    resultList = CoreConn.Query<Roles>("select roles.* from users inner join userrole on userrole.userid = users.userid inner join roles on roles.roleid = userrole.roleid where users.userid = ?", userid);
                }
                catch (Exception e)
                {

                }

                return resultList;
            }
        }
    }
}
