<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="DotNetNuke.Entities.Portals" %>
<%@ Import Namespace="DotNetNuke.Entities.Users" %>
<%@ Import Namespace="DotNetNuke.Security.Roles" %>
<%@ Register TagPrefix="tb" Namespace="TalveBex.DNN.Controls.AdvancedRolesSelectionGrid" Assembly="AdvancedRolesSelectionGrid" %>
<script runat="server">
    // The host's part: the portals, role groups, roles and signed-in user that DNN would read from its database
    protected void Page_Init(object sender, EventArgs e) {
        PortalController.Portals = new List<PortalInfo> {
            new PortalInfo { PortalID = 0, PortalName = "Main site" },
            new PortalInfo { PortalID = 1, PortalName = "Partner site" } };
        RoleController.RoleGroups = new List<RoleGroupInfo> {
            new RoleGroupInfo { PortalID = 0, RoleGroupID = 1, RoleGroupName = "Staff" },
            new RoleGroupInfo { PortalID = 0, RoleGroupID = 2, RoleGroupName = "Clubs" },
            new RoleGroupInfo { PortalID = 1, RoleGroupID = 3, RoleGroupName = "Partners" } };
        RoleController.Roles = new List<RoleInfo> {
            new RoleInfo { PortalID = 0, RoleID = 0, RoleName = "Administrators", Description = "Manage the site", UserCount = 2 },
            new RoleInfo { PortalID = 0, RoleID = 1, RoleName = "Registered Users", Description = "Everyone with an account", UserCount = 120 },
            new RoleInfo { PortalID = 0, RoleID = 2, RoleName = "Subscribers", Description = "Get the newsletter", UserCount = 45 },
            new RoleInfo { PortalID = 0, RoleID = 3, RoleName = "Editors", Description = "Write the news", UserCount = 5, RoleGroupID = 1 },
            new RoleInfo { PortalID = 0, RoleID = 4, RoleName = "Translators", Description = "Awaiting approval", RoleGroupID = 1, Status = RoleStatus.Pending },
            new RoleInfo { PortalID = 0, RoleID = 5, RoleName = "Chess Club", Description = "Plays on Fridays", UserCount = 12, RoleGroupID = 2, SecurityMode = SecurityMode.SocialGroup },
            new RoleInfo { PortalID = 0, RoleID = 6, RoleName = "Hiking Club", Description = "Walks on Sundays", UserCount = 8, RoleGroupID = 2, SecurityMode = SecurityMode.SocialGroup },
            new RoleInfo { PortalID = 1, RoleID = 7, RoleName = "Partner Admins", Description = "Manage the partner site", UserCount = 1 },
            new RoleInfo { PortalID = 1, RoleID = 8, RoleName = "Resellers", Description = "Sell our products", UserCount = 14, RoleGroupID = 3 } };
        UserController.CurrentUser = new UserInfo { IsSuperUser = true };
    }

    protected void Page_Load(object sender, EventArgs e) {
        if (!IsPostBack) grdRoles.SelectedRoleNames = new List<string> { "Registered Users" };
    }

    protected void btnSave_Click(object sender, EventArgs e) {
        lblSaved.Text = "Selected roles: " + string.Join(", ", grdRoles.SelectedRoleNames);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>RolesSelectionGrid example</title></head>
<body>
    <form runat="server">
        <tb:RolesSelectionGrid ID="grdRoles" runat="server" ShowPortalSelector="true" ShowSecurityModeSelector="true" ShowUnauthenticatedUsers="true" ShowAllUsers="true" />
        <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
        <asp:Label ID="lblSaved" runat="server" />
    </form>
</body>
</html>
