/*
 * Defines the role names and groups them by tier and by kind in one static dictionary, Group. The
 * four tier lists, System, Distributor, Reseller and Company, divide the twenty-five roles with no
 * overlap, and Any holds all of them. Admins and Controllers cut across the tiers, picking the
 * admin or controller role of each tier plus SysAdmin. Looking up Group with a Level returns the
 * role names that belong to it.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CoreServiceNamesLib
{
    public class RoleNames
    {
        /// <summary>
        /// This is the only value in upper case, so comparing it with "SysAdmin" under the default
        /// case-sensitive equality fails.
        /// </summary>
        public const string SysAdmin = "SYSADMIN";

        public const string TaskService = "TaskService";

        public const string FaxOperator = "FaxOperator";

        public const string NextcloudOperator = "NextcloudOperator";

        public const string ValidationOperator = "ValidationOperator";

        public const string OnboardingOperator = "OnboardingOperator";

        public const string MonitoringOperator = "MonitoringOperator";

        public const string DecryptionOperator = "DecryptionOperator";

        public const string DataProtectionPartner = "DataProtectionPartner";

        public const string DistributorAdmin = "DistributorAdmin";

        public const string DistributorController = "DistributorController";

        public const string DistributorUser = "DistributorUser";

        public const string ResellerAdmin = "ResellerAdmin";

        public const string ResellerController = "ResellerController";

        public const string ResellerUser = "ResellerUser";

        public const string CompanyAdmin = "CompanyAdmin";

        public const string CompanyController = "CompanyController";

        public const string CompanyDepartmentHead = "CompanyDepartmentHead";

        public const string CompanyUserUpdatesAllowed = "CompanyUserUpdatesAllowed";

        public const string CompanyUser = "CompanyUser";

        public const string CompanyFaxUser = "CompanyFaxUser";

        public const string CompanyBzlUser = "CompanyBzlUser";

        public const string CompanyPzaUser = "CompanyPzaUser";

        public const string CompanyApprover = "CompanyApprover";

        public const string CompanyRecipient = "CompanyRecipient";

        /// <summary>
        /// The members take values from Any = 0 to Controllers = 6 in declaration order, so
        /// default(Level) is Any. Each Description text equals its member name.
        /// </summary>
        public enum Level
        {
            [Description("Any")]
            Any,

            [Description("System")]
            System,

            [Description("Distributor")]
            Distributor,

            [Description("Reseller")]
            Reseller,

            [Description("Company")]
            Company,

            [Description("Admins")]
            Admins,

            [Description("Controllers")]
            Controllers
        };

        /// <summary>
        /// Every declared Level has a key, so the indexer finds a list for each one, while an
        /// integer cast outside 0 to 6 throws KeyNotFoundException. One role can sit in several
        /// lists; SysAdmin appears under Any, System, Admins and Controllers. A new role must go
        /// into Any and into its tier list, or Any stops being the sum 9 + 3 + 3 + 10 = 25. The
        /// dictionary and its lists are writable and shared by all callers in the process.
        /// </summary>
        public static Dictionary<Level, List<string>> Group = new Dictionary<Level, List<string>>()
        {
            { Level.Any,  new List<string>()
            {
                SysAdmin, TaskService, FaxOperator, NextcloudOperator, ValidationOperator,
                OnboardingOperator, MonitoringOperator, DecryptionOperator, DataProtectionPartner, DistributorAdmin, DistributorController,
                DistributorUser, ResellerAdmin, ResellerController, ResellerUser, CompanyAdmin, CompanyController,
                CompanyDepartmentHead, CompanyUserUpdatesAllowed, CompanyUser, CompanyFaxUser, CompanyBzlUser, CompanyPzaUser, CompanyApprover, CompanyRecipient
            } },
            { Level.System,  new List<string>()
            {
                SysAdmin, TaskService, FaxOperator, NextcloudOperator, ValidationOperator, OnboardingOperator,
                MonitoringOperator, DecryptionOperator, DataProtectionPartner
            } },
            { Level.Distributor,  new List<string>()
            {
                DistributorAdmin, DistributorController, DistributorUser
            } },
            { Level.Reseller, new List<string>()
            {
                ResellerAdmin, ResellerController, ResellerUser
            } },
            { Level.Company, new List<string>()
            {
                CompanyAdmin, CompanyController, CompanyDepartmentHead, CompanyUserUpdatesAllowed, CompanyUser, CompanyFaxUser, CompanyBzlUser, CompanyPzaUser, CompanyApprover, CompanyRecipient
            } },
            { Level.Admins,  new List<string>()
            {
                SysAdmin, DistributorAdmin, ResellerAdmin, CompanyAdmin
            } },
            { Level.Controllers, new List<string>()
            {
                SysAdmin, DistributorController, ResellerController, CompanyController
            } }
        };
    }
}
