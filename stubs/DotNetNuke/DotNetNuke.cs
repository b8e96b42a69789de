// Stand-in for the DNN (DotNetNuke) Platform, the host program that loads RolesSelectionGrid:
// only the members that the control calls. The host's data, which DNN keeps in its database and
// request, sits in the public static fields of the controllers; the example site and the tests fill them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace DotNetNuke.Framework {
    public static class ServiceLocator<TContract, TSelf> where TSelf : TContract, new() {
        public static readonly TContract Instance = new TSelf();
    }
}

namespace DotNetNuke.Common {
    public static class Globals {
        public const string glbRoleAllUsers = "-1";
        public const string glbRoleAllUsersName = "All Users";
        public const string glbRoleUnauthUser = "-3";
        public const string glbRoleUnauthUserName = "Unauthenticated Users";
    }
}

namespace DotNetNuke.Entities.Portals {
    public class PortalInfo {
        public int PortalID { get; set; }
        public string PortalName { get; set; }
    }

    public class PortalSettings {
        public int PortalId { get; set; }
    }

    public interface IPortalController {
        PortalSettings GetCurrentPortalSettings();
    }

    public class PortalController : IPortalController {
        public static List<PortalInfo> Portals = new List<PortalInfo>();
        public static PortalSettings CurrentPortalSettings = new PortalSettings();

        public PortalSettings GetCurrentPortalSettings() {
            return CurrentPortalSettings;
        }

        public ArrayList GetPortals() {
            return new ArrayList(Portals);
        }
    }
}

namespace DotNetNuke.Entities.Users {
    public class UserInfo {
        public bool IsSuperUser { get; set; }
    }

    public interface IUserController {
        UserInfo GetCurrentUserInfo();
    }

    public class UserController : IUserController {
        public static UserInfo CurrentUser = new UserInfo();

        public UserInfo GetCurrentUserInfo() {
            return CurrentUser;
        }
    }
}

namespace DotNetNuke.Security.Roles {
    public enum RoleStatus { Approved, Pending }

    public enum SecurityMode { SecurityRole = 0, SocialGroup = 1, Both = 2 }

    public class RoleInfo {
        public int PortalID { get; set; }
        public int RoleID { get; set; }
        public string RoleName { get; set; }
        public string Description { get; set; }
        public SecurityMode SecurityMode { get; set; }
        public int UserCount { get; set; }
        public int RoleGroupID { get; set; } = -1; //-1: a global role, in no role group
        public RoleStatus Status { get; set; }
    }

    public class RoleGroupInfo {
        public int PortalID { get; set; }
        public int RoleGroupID { get; set; }
        public string RoleGroupName { get; set; }
    }

    public interface IRoleController {
        IList<RoleInfo> GetRoles(int portalId, Func<RoleInfo, bool> predicate);
    }

    public class RoleController : IRoleController {
        public static List<RoleInfo> Roles = new List<RoleInfo>();
        public static List<RoleGroupInfo> RoleGroups = new List<RoleGroupInfo>();

        public IList<RoleInfo> GetRoles(int portalId, Func<RoleInfo, bool> predicate) {
            return Roles.Where(r => r.PortalID == portalId && predicate(r)).ToList();
        }

        public static ArrayList GetRoleGroups(int portalId) {
            return new ArrayList(RoleGroups.Where(g => g.PortalID == portalId).ToList());
        }
    }
}

namespace DotNetNuke.Services.Localization {
    public class Localization {
        public const string SharedResourceFile = "~/App_GlobalResources/SharedResources.resx";

        public static string GetString(string key) {
            return GetString(key, SharedResourceFile);
        }

        /// <summary>
        /// The value of key in the .resx file, null where there is no site, file or key.
        /// A key without a dot stands for key.Text
        /// </summary>
        public static string GetString(string key, string resourceFile) {
            if (HttpContext.Current == null) return null;
            string path = HttpContext.Current.Server.MapPath(resourceFile);
            if (!File.Exists(path)) return null;
            if (!key.Contains(".")) key += ".Text";
            return XDocument.Load(path).Root.Elements("data")
                .Where(d => (string)d.Attribute("name") == key)
                .Select(d => (string)d.Element("value")).FirstOrDefault();
        }

        /// <summary>
        /// Translates the built-in pseudo-roles; any other role name comes back as it is
        /// </summary>
        public static string LocalizeRole(string role) {
            if (role != Common.Globals.glbRoleAllUsersName && role != Common.Globals.glbRoleUnauthUserName) return role;
            return GetString(role.Replace(" ", "")) ?? role;
        }
    }
}

namespace DotNetNuke.UI.WebControls {
    /// <summary>
    /// Puts a CheckBox into the cell, ticked on data binding from the data item's DataField
    /// </summary>
    public class CheckBoxColumnTemplate : ITemplate {
        public string DataField { get; set; }

        public void InstantiateIn(Control container) {
            var checkBox = new CheckBox();
            checkBox.DataBinding += (sender, e) => checkBox.Checked = Convert.ToBoolean(
                DataBinder.GetPropertyValue(((IDataItemContainer)checkBox.NamingContainer).DataItem, DataField));
            container.Controls.Add(checkBox);
        }
    }
}
