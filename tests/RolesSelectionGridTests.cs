/*
 * Tests RolesSelectionGrid against host data held in the static fields of PortalController,
 * UserController and RoleController. The constructor refills those fields, and xUnit makes a new
 * instance for each test, so every test starts from the same data. Each test puts a grid on a
 * Page, applies its settings and then sets SelectedRoleNames. It reads the rows back by the shown
 * name in cell 2 and the CheckBox in cell 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using TalveBex.DNN.Controls.AdvancedRolesSelectionGrid;
using Xunit;

namespace TalveBex.DNN.Tests {
    public class RolesSelectionGridTests {
        /// <summary>
        /// Portal 0 has three approved security roles, Editors in group 1 among them, plus
        /// Translators, which is pending, and Chess Club, which is a social group. Portal 1 has one
        /// role in group 2 and one in no group.
        /// </summary>
        public RolesSelectionGridTests() {
            PortalController.Portals = new List<PortalInfo> { new PortalInfo { PortalID = 0 }, new PortalInfo { PortalID = 1 } };
            PortalController.CurrentPortalSettings = new PortalSettings { PortalId = 0 };
            UserController.CurrentUser = new UserInfo();
            RoleController.RoleGroups = new List<RoleGroupInfo> {
                new RoleGroupInfo { PortalID = 0, RoleGroupID = 1, RoleGroupName = "Staff" },
                new RoleGroupInfo { PortalID = 1, RoleGroupID = 2, RoleGroupName = "Partners" } };
            RoleController.Roles = new List<RoleInfo> {
                new RoleInfo { PortalID = 0, RoleName = "Registered Users" },
                new RoleInfo { PortalID = 0, RoleName = "Editors", RoleGroupID = 1 },
                new RoleInfo { PortalID = 0, RoleName = "Translators", RoleGroupID = 1, Status = RoleStatus.Pending },
                new RoleInfo { PortalID = 0, RoleName = "Administrators" },
                new RoleInfo { PortalID = 0, RoleName = "Chess Club", SecurityMode = SecurityMode.SocialGroup },
                new RoleInfo { PortalID = 1, RoleName = "Resellers", RoleGroupID = 2 },
                new RoleInfo { PortalID = 1, RoleName = "Partner Admins" } };
        }

        // A page holding the control, bound as the page binds it: by setting SelectedRoleNames
        private static RolesSelectionGrid Bind(Action<RolesSelectionGrid> setUp, params string[] selected) {
            // setUp runs before SelectedRoleNames is set, so filters such as RoleGroupID are
            // already in force when the rows are bound.
            var grid = new RolesSelectionGrid();
            var form = new HtmlForm();
            new Page().Controls.Add(form);
            form.Controls.Add(grid);
            setUp(grid);
            grid.SelectedRoleNames = selected.ToList();
            return grid;
        }

        private static List<string> Shown(RolesSelectionGrid grid) {
            return grid.Items.Cast<DataGridItem>().Select(i => i.Cells[2].Text).ToList();
        }

        private static CheckBox Box(RolesSelectionGrid grid, string roleName) {
            // Single throws when no row or more than one row shows that name, so a role that is
            // missing or shown twice fails the test here.
            return (CheckBox)grid.Items.Cast<DataGridItem>().Single(i => i.Cells[2].Text == roleName).Cells[1].Controls[0];
        }

        [Fact]
        public void ListsTheCurrentPortalsApprovedRolesByName() {
            var grid = Bind(g => { });
            // Only portal 0 is listed, sorted by name, without the pending Translators or the
            // social group Chess Club.
            Assert.Equal(new[] { "Administrators", "Editors", "Registered Users" }, Shown(grid));
        }

        [Fact]
        public void GivesBackThePreselectedAndTickedRoles() {
            var grid = Bind(g => { }, "Editors");
            Assert.True(Box(grid, "Editors").Checked);
            Assert.False(Box(grid, "Administrators").Checked);
            Box(grid, "Administrators").Checked = true;
            Box(grid, "Editors").Checked = false;
            // The result follows the current ticks, not the names set at binding: Editors was
            // preselected, then unticked, so only Administrators remains.
            Assert.Equal(new[] { "Administrators" }, grid.SelectedRoleNames);
        }

        // A request of a site whose SharedResources.resx names the pseudo-role All Users in German
        private class GermanSiteRequest : SimpleWorkerRequest {
            private readonly string site;
            public GermanSiteRequest(string site) : base("/", site, "Default.aspx", "", TextWriter.Null) { this.site = site; }
            /// <summary>
            /// The leading slash is trimmed because Path.Combine returns the second path alone when
            /// that path is rooted, which would leave the site folder out.
            /// </summary>
            public override string MapPath(string path) { return Path.Combine(site, path.TrimStart('/')); }
        }

        [Fact]
        public void GivesBackTheRoleNameOfATickedLocalizedRole() {
            // Each run gets a fresh folder under the temp path, and the finally block deletes it.
            var site = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            site.CreateSubdirectory("App_GlobalResources");
            File.WriteAllText(Path.Combine(site.FullName, "App_GlobalResources", "SharedResources.resx"),
                "<root><data name=\"AllUsers.Text\"><value>Alle Benutzer</value></data></root>");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // With a current HttpContext, Localization.GetString can read the German resx.
            // Resetting it to null in the finally block gives later tests no site, so pseudo-role
            // names stay in English.
            HttpContext.Current = new HttpContext(new GermanSiteRequest(site.FullName));
            try {
                var grid = Bind(g => g.ShowAllUsers = true);
                Box(grid, "Alle Benutzer").Checked = true;
                // The row shows the translation, but the selection gives back the built-in name
                // "All Users".
                Assert.Equal(new[] { "All Users" }, grid.SelectedRoleNames);
                // Setting the names back ticks the translated row again, so the round trip loses
                // nothing.
                grid.SelectedRoleNames = grid.SelectedRoleNames;
                Assert.True(Box(grid, "Alle Benutzer").Checked);
            }
            finally {
                HttpContext.Current = null;
                site.Delete(true);
            }
        }

        // The control's own state, saved at the end of a request and loaded on the page's postback
        private class PostedBackGrid : RolesSelectionGrid {
            public object SaveState() { TrackViewState(); return SaveViewState(); }
            public void LoadState(object state) { LoadViewState(state); }
        }

        [Fact]
        public void KeepsTheTicksThatARoleGroupHidesOverPostBacks() {
            // The first grid plays the first request and ticks Administrators. Its saved state is
            // loaded into a second grid, which plays the postback.
            var grid = new PostedBackGrid();
            new Page().Controls.Add(grid);
            grid.SelectedRoleNames = new List<string>();
            Box(grid, "Administrators").Checked = true;
            var postedBack = new PostedBackGrid();
            new Page().Controls.Add(postedBack);
            postedBack.LoadState(grid.SaveState());
            // Group 1 hides the Administrators row, yet the tick saved in state must still appear
            // in the selection.
            postedBack.RoleGroupID = 1;
            Assert.Equal(new[] { "Administrators" }, postedBack.SelectedRoleNames);
        }

        [Fact]
        public void RoleGroupSelectorFiltersByGroupAndHidesWithoutGroups() {
            // Group 1 shows only Editors because Translators is pending. Group -1 shows the roles
            // that belong to no group.
            Assert.Equal(new[] { "Editors" }, Shown(Bind(g => g.RoleGroupID = 1)));
            Assert.Equal(new[] { "Administrators", "Registered Users" }, Shown(Bind(g => g.RoleGroupID = -1)));
            RoleController.RoleGroups.Clear();
            // With no role groups in the portal, the container around the group selector is
            // hidden.
            Assert.False(Bind(g => { }).FindControl("ctlRoleGroup").Parent.Visible);
        }

        [Fact]
        public void SecurityModeSelectorShowsSocialGroupsOrBoth() {
            // Social-group mode lists only Chess Club and, with the selector shown, adds a
            // SecurityMode column. Both mode gives the three approved security roles plus Chess
            // Club, four in all.
            var grid = Bind(g => { g.ShowSecurityModeSelector = true; g.SecurityMode = SecurityMode.SocialGroup; });
            Assert.Equal(new[] { "Chess Club" }, Shown(grid));
            Assert.Contains(grid.Columns.OfType<BoundColumn>(), c => c.DataField == "SecurityMode");
            Assert.Equal(4, Shown(Bind(g => g.SecurityMode = SecurityMode.Both)).Count);
        }

        [Fact]
        public void PortalSelectorSwitchesRolesAndGroupsForASuperUser() {
            // For a user who is not a superuser, the portal selector is not created at all.
            Assert.Null(Bind(g => g.ShowPortalSelector = true).FindControl("ctlPortal"));
            UserController.CurrentUser = new UserInfo { IsSuperUser = true };
            var grid = Bind(g => g.ShowPortalSelector = true);
            var portals = (DropDownList)grid.FindControl("ctlPortal");
            Assert.Equal(2, portals.Items.Count);
            portals.SelectedValue = "1";
            ((IPostBackDataHandler)portals).RaisePostDataChangedEvent();
            grid.SelectedRoleNames = new List<string>();
            Assert.Equal(new[] { "Partner Admins", "Resellers" }, Shown(grid));
            Assert.Equal("Partners", ((DropDownList)grid.FindControl("ctlRoleGroup")).Items[2].Text);
            grid.RoleGroupID = 2;
            grid.SelectedRoleNames = new List<string>();
            Assert.Equal(new[] { "Resellers" }, Shown(grid));
        }

        [Fact]
        public void PseudoRolesForAllOrGlobalRolesOnlyNotSocialGroups() {
            Action<RolesSelectionGrid> pseudoRoles = g => { g.ShowAllUsers = true; g.ShowUnauthenticatedUsers = true; };
            // With no group filter, the pseudo-roles are sorted in among the real roles. A group
            // filter of -1 keeps them, while group 1 and social-group mode leave them out.
            Assert.Equal(new[] { "Administrators", "All Users", "Editors", "Registered Users", "Unauthenticated Users" }, Shown(Bind(pseudoRoles)));
            Assert.Contains("All Users", Shown(Bind(g => { pseudoRoles(g); g.RoleGroupID = -1; })));
            Assert.Equal(new[] { "Editors" }, Shown(Bind(g => { pseudoRoles(g); g.RoleGroupID = 1; })));
            Assert.Equal(new[] { "Chess Club" }, Shown(Bind(g => { pseudoRoles(g); g.SecurityMode = SecurityMode.SocialGroup; })));
        }

        [Fact]
        public void NoGridWhenNothingMatches() {
            // No approved social group belongs to group 1, so no row matches and the control named
            // ctlRoles is hidden.
            var grid = Bind(g => { g.RoleGroupID = 1; g.SecurityMode = SecurityMode.SocialGroup; });
            Assert.Empty(grid.Items);
            Assert.False(grid.FindControl("ctlRoles").Visible);
        }
    }
}
