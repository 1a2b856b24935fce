/*
 * Stores the signed-in user as a single SQLite row and reads it back. The row uses key 1 unless Id
 * is changed, so GetCurrentUser fetches that one row, and a user built from a User record lands on
 * the same key when saved.
 */
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

#nullable enable

namespace IxnoTo.EltaNix.Models.Account
{
    public class CurrentUser
    {
        [PrimaryKey]
        public int Id { get; set; } = 1;

        public int UserUID { get; set; }
        public int EnterpriseUID { get; set; }
        public string? UserName { get; set; }
        public string? EMail { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public DateTime LoginTime { get; set; }
        public string? Roles { get; set; }
        public string? Disciplines { get; set; }
        public int VersionOrdinal { get; set; }
        public string? EnterpriseName { get; set; }
        public string? DomainName { get; set; }
        public int WorkerUID { get; set; }
        public string? Token { get; set; }
        public string? RefreshToken { get; set; }
        public Guid SyncID { get; set; } = Guid.Empty;
        public DateTime? ExpirationTime { get; set; } = null;

        public CurrentUser()
        {
        }

        /// <summary>
        /// Copies identity, enterprise and role fields from a User, with LoginTime taken from its
        /// LastLoginDate; EMail, Token, RefreshToken, VersionOrdinal and ExpirationTime stay unset.
        /// </summary>
        public CurrentUser(User user)
        {
            UserUID = user.UserUID;
            EnterpriseUID = user.EnterpriseUID;
            UserName = user.UserName;
            FirstName = user.FirstName;
            LastName = user.LastName;
            Roles = user.Roles;
            Disciplines = user.Disciplines;
            DomainName = user.DomainName;
            EnterpriseName = user.EnterpriseName;
            LoginTime = user.LastLoginDate;

            WorkerUID = user.WorkerUID;
            SyncID = user.SyncID;
        }
    }

    public class CurrentUserFactory
    {
        /// <summary>
        /// sqlite-net's Get throws when no row has the key, and the catch turns that or any other
        /// failure into null, so callers must handle null.
        /// </summary>
        public static CurrentUser? GetCurrentUser(IDatabaseConnection database)
        {
            try
            {
                return database.Connection.Get<CurrentUser>(1);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads every stored row into a list; an empty table gives an empty list, and errors are
        /// not caught here.
        /// </summary>
        public static List<CurrentUser> GetAll(IDatabaseConnection database)
        {
            List<CurrentUser> results = [];

            var resultsQuery = database.Connection.Table<CurrentUser>();

            foreach (var item in resultsQuery)
            {
                results.Add(item);
            }


            return results;
        }
    }
}
