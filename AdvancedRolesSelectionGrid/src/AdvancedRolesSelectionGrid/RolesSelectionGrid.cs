/*
 * A DotNetNuke server control that shows a grid of roles with a checkbox per row, optionally
 * preceded by portal, role group and security-mode selectors, and keeps track of which role names
 * are checked across postbacks. CreateChildControls builds the selectors, the grid and its
 * columns. OnPreRender then calls BindData, which queries approved roles for the chosen portal,
 * group and mode, marks each role whose name is in the selected list, and binds the grid. The
 * selected names live in _SelectedRoleNames: they are refreshed from the grid's checkboxes
 * whenever the list is read, saved into ViewState as an array, and restored in LoadViewState. Each
 * filter is read from its live selector first, then from ViewState, then from a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace TalveBex.DNN.Controls.AdvancedRolesSelectionGrid {
    [ToolboxData("<{0}:RolesSelectionGrid runat=server></{0}:RolesSelectionGrid>")]
    public class RolesSelectionGrid : Control, INamingContainer {
        #region Private vars
        /// <summary>
        /// Outer wrapper that holds every child row, the grid and the no-matches text; it is the
        /// only control added directly to this control.
        /// </summary>
        private HtmlGenericControl divRolesSelectionControl;
        /// <summary>
        /// Stays null unless the portal selector is created in CreateChildControls, in which case
        /// PortalID reads from ViewState or the current portal instead.
        /// </summary>
        private DropDownList ddlPortal;
        /// <summary>
        /// Row returned by AddField for the role group dropdown; BindRoleGroups hides it when the
        /// portal has no role groups.
        /// </summary>
        private HtmlGenericControl divRoleGroup;
        private DropDownList ddlRoleGroup;
        private RadioButtonList rblSecurityMode;
        private DataGrid dgRolesSelection;

        /// <summary>
        /// Shown instead of the grid when the filters match no roles.
        /// </summary>
        private LiteralControl litNoMatches;
        /// <summary>
        /// Holds raw RoleName values, not localized names, compared with exact, case-sensitive
        /// string equality.
        /// </summary>
        private List<string> _SelectedRoleNames = new List<string>();
        private List<RoleDTO> _Roles = new List<RoleDTO>();

        /// <summary>
        /// Lazily filled caches that are not kept in ViewState, so they are reloaded on each
        /// request; _RoleGroups is reset when the portal changes.
        /// </summary>
        private List<PortalInfo> _Portals;
        private List<RoleGroupInfo> _RoleGroups;
        #endregion

        #region private roledto class
        /// <summary>
        /// Flattens RoleInfo into the values the grid binds to by name through DataField and
        /// DataKeyField, so renaming a property breaks the matching column binding.
        /// </summary>
        private class RoleDTO {
            public int RoleID { get; set; }
            public string RoleName { get; set; }
            public string LocalizedRoleName { get; set; }
            public string Description { get; set; }
            public SecurityMode SecurityMode { get; set; }
            public int UserCount { get; set; }
            public bool Selected { get; set; }
            public RoleDTO(RoleInfo roleInfo, bool selected) {
                RoleID = roleInfo.RoleID;
                RoleName = roleInfo.RoleName;
                // The grid displays this localized name, while RoleName stays the data key and the
                // value used for selection.
                LocalizedRoleName = Localization.LocalizeRole(roleInfo.RoleName);
                Description = roleInfo.Description;
                SecurityMode = roleInfo.SecurityMode;
                UserCount = roleInfo.UserCount;
                Selected = selected;
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The grid is only assigned in CreateChildControls, so these pass-throughs need child
        /// controls to exist.
        /// </summary>
        public DataGridColumnCollection Columns {
            get { return dgRolesSelection.Columns; }
        }

        public DataGridItemCollection Items {
            get { return dgRolesSelection.Items; }
        }
        /// <summary>
        /// Rolename to be preselected
        /// </summary>
        public List<string> SelectedRoleNames {
            // Reads the checkbox states from the current grid items first, so the list includes
            // what the user ticked on this postback.
            get { 
                UpdateSelectedRoleNames();
                return _SelectedRoleNames; 
            }
            // The list is stored by reference, so later updates change the caller's list. During
            // the rebind, IsSelected reads the getter, which merges the checkbox states of the
            // grid's existing items into the new list before the grid is rebound.
            set { _SelectedRoleNames = value; BindData(); }
        }
        ///SharedResources.resx
        public string LocalResourceFile
        {
            get
            {
                string resFileRoot;
                // Falls back to the shared resource file whenever no value has been stored.
                if (ViewState["LocalResourceFile"] != null) resFileRoot = Convert.ToString(ViewState["LocalResourceFile"]);
                else resFileRoot = Localization.SharedResourceFile;
                return resFileRoot;
                
            }
            set { ViewState["LocalResourceFile"] = value; }
        }
        /// <summary>
        /// Flag to set whether the portal select should be shown
        /// </summary>
        public bool ShowPortalSelector {
            get { return ViewState["ShowPortalSelector"] == null ? false : Convert.ToBoolean(ViewState["ShowPortalSelector"]); }
            set { ViewState["ShowPortalSelector"] = value; }
        }
        /// <summary>
        /// Flag to set whether the role group selector should be shown
        /// </summary>
        public bool ShowRoleGroupSelector {
            get { return ViewState["ShowRoleGroupSelector"] == null ? true : Convert.ToBoolean(ViewState["ShowRoleGroupSelector"]); }
            set { ViewState["ShowRoleGroupSelector"] = value; }
        }
        /// <summary>
        /// Flag to set whether the security mode selector should be shown
        /// </summary>
        public bool ShowSecurityModeSelector {
            get { return ViewState["ShowSecurityModeSelector"] == null ? false : Convert.ToBoolean(ViewState["ShowSecurityModeSelector"]); }
            set { ViewState["ShowSecurityModeSelector"] = value; }
        }
        /// <summary>
        /// Flag to set whether the Description should be shown
        /// </summary>
        public bool ShowDescription {
            get { return ViewState["ShowDescription"] == null ? true : Convert.ToBoolean(ViewState["ShowDescription"]); }
            set { ViewState["ShowDescription"] = value; }
        }
        /// <summary>
        /// Flag to set whether the User Count should be shown
        /// </summary>
        public bool ShowUserCount {
            get { return ViewState["ShowUserCount"] == null ? true : Convert.ToBoolean(ViewState["ShowUserCount"]); }
            set { ViewState["ShowUserCount"] = value; }
        }
        /// <summary>
        /// Flag to indicate whether or not to show Unauthenticated Users (-3)
        /// </summary>
        public bool ShowUnauthenticatedUsers {
            get { return ViewState["ShowUnauthenticatedUsers"] == null ? false : Convert.ToBoolean(ViewState["ShowUnauthenticatedUsers"]); }
            set { ViewState["ShowUnauthenticatedUsers"] = value; }
        }
        /// <summary>
        /// Flag to indicate whether or not to show All Users (-1)
        /// </summary>
        public bool ShowAllUsers {
            get { return ViewState["ShowAllUsers"] == null ? false : Convert.ToBoolean(ViewState["ShowAllUsers"]); }
            set { ViewState["ShowAllUsers"] = value; }
        }

        /// <summary>
        /// PortalID of Roles to be displayed
        /// </summary>
        public int PortalID {
            get {
                // Resolution order is the portal dropdown's value, then ViewState, then the
                // current portal settings. For example, a superuser who picks the second portal
                // gets that portal's ID even when ViewState holds another value.
                if (ddlPortal != null && !string.IsNullOrEmpty(ddlPortal.SelectedValue)) return int.Parse(ddlPortal.SelectedValue);
                else if (ViewState["PortalID"] != null) return Convert.ToInt32(ViewState["PortalID"]);
                else return ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentPortalSettings().PortalId;
            }
            set {
                // Ensures the dropdown already exists if it is going to exist, so the value goes
                // to it rather than to a ViewState entry that the getter would bypass.
                EnsureChildControls();
                if (ddlPortal != null) ddlPortal.SelectedValue = value.ToString();
                else ViewState["PortalID"] = value;
            }
        }

        /// <summary>
        /// RoleGroupID of Roles to be displayed
        /// -2 will show all the roles, regardless of RoleGroup
        /// -1 will show the global roles only
        /// </summary>
        public int RoleGroupID {
            get {
                // When the group dropdown exists but has no selected value, for example because
                // the portal has no role groups, this falls through to ViewState or -2.
                if (ddlRoleGroup != null && !string.IsNullOrEmpty(ddlRoleGroup.SelectedValue)) return int.Parse(ddlRoleGroup.SelectedValue);
                else if (ViewState["RoleGroupID"] != null) return Convert.ToInt32(ViewState["RoleGroupID"]);
                else return -2;
            }
            set {
                EnsureChildControls();
                if (ddlRoleGroup != null) ddlRoleGroup.SelectedValue = value.ToString();
                else ViewState["RoleGroupID"] = value;
            }
        }

        /// <summary>
        /// SecurityMode of Roles to be displayed
        /// SecurityRole = 0,
        /// SocialGroup = 1,
        /// Both = 2
        /// </summary>
        public SecurityMode SecurityMode {
            get {
                // The radio items carry the enum's integer values as strings, so parsing the
                // selected value maps straight back to SecurityMode.
                if (rblSecurityMode != null && !string.IsNullOrEmpty(rblSecurityMode.SelectedValue)) return (SecurityMode)int.Parse(rblSecurityMode.SelectedValue);
                else if (ViewState["SecurityMode"] != null) return (SecurityMode)Convert.ToInt32(ViewState["SecurityMode"]);
                else return SecurityMode.SecurityRole;
            }
            set {
                EnsureChildControls();
                // Both branches store the integer as a decimal string; the getter converts
                // ViewState with Convert.ToInt32, so the string form reads back correctly.
                if (rblSecurityMode != null) rblSecurityMode.SelectedValue = ((int)value).ToString("d");
                else ViewState["SecurityMode"] = ((int)value).ToString("d");
            }
        }
        #endregion

        #region Private properties
        List<PortalInfo> Portals {
            get {
                // Loaded once per control instance from every portal the PortalController returns.
                if (_Portals == null) _Portals = new PortalController().GetPortals().Cast<PortalInfo>().ToList();
                return _Portals;
            }
        }
        List<RoleGroupInfo> RoleGroups {
            get {
                // Bound to whichever PortalID is in effect on first access, which goes stale after
                // a portal change unless _RoleGroups is cleared first.
                if (_RoleGroups == null) _RoleGroups = RoleController.GetRoleGroups(PortalID).Cast<RoleGroupInfo>().ToList();
                return _RoleGroups;
            }
        }
        #endregion

        #region Private methods
        private void BindPortals() {
            if (ddlPortal != null) {
                ddlPortal.DataSource = Portals;
                ddlPortal.DataBind();
            }
        }
        private void BindRoleGroups() {
            if (ddlRoleGroup != null) {
                ddlRoleGroup.DataSource = RoleGroups;
                ddlRoleGroup.DataBind();
                // The two pseudo-entries are added only when real groups exist. Inserting AllRoles
                // at index 0 last places it above GlobalRoles, and it starts selected, which
                // matches the -2 default.
                if (ddlRoleGroup.Items.Count > 0) {
                    ddlRoleGroup.Items.Insert(0, new ListItem(Localization.GetString("GlobalRoles"), "-1"));
                    ddlRoleGroup.Items.Insert(0, new ListItem(Localization.GetString("AllRoles"), "-2") { Selected = true });
                    divRoleGroup.Visible = true;
                }
                else divRoleGroup.Visible = false;
            }
        }

        private void BindData() {
            EnsureChildControls();
            BindRolesGrid();
        }

        private void BindRolesGrid() {
            // The list is rebuilt on every bind, so RoleDTO instances never persist between
            // requests.
            _Roles = new List<RoleDTO>();
            foreach (var role in GetRoles()) {
                _Roles.Add(new RoleDTO(role, IsSelected(role.RoleName)));
            }
            // At this point the grid items still come from before DataBind, so this captures their
            // checkbox states before they are replaced.
            UpdateSelectedRoleNames();
            dgRolesSelection.DataSource = _Roles;
            dgRolesSelection.DataBind();
            // An empty result hides the grid and shows the no-matches literal instead.
            dgRolesSelection.Visible = _Roles.Count > 0;
            litNoMatches.Visible = !dgRolesSelection.Visible;
        }

        private bool IsSelected(string roleName) {
            // Each call goes through the SelectedRoleNames getter, which rescans the whole grid,
            // so this scan runs once per role.
            return SelectedRoleNames.Any(r => r == roleName);
        }

        private List<RoleInfo> GetRoles() {
            // Read once into a local so that both lambdas and the pseudo-role check use the same
            // mode value.
            var securityMode = SecurityMode;
            // A RoleGroupID of -1 or higher matches roles in exactly that group, so -1 yields
            // roles whose RoleGroupID is -1. Only -2 skips the group filter. Both branches keep
            // only approved roles.
            var roles =
                RoleGroupID > -2 ?
                    ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(
                        this.PortalID,
                        r => r.RoleGroupID == RoleGroupID && (r.SecurityMode == securityMode || securityMode == SecurityMode.Both) && r.Status == RoleStatus.Approved) :
                    ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(
                        this.PortalID,
                        r => (r.SecurityMode == securityMode || securityMode == SecurityMode.Both) && r.Status == RoleStatus.Approved);

            // Pseudo-roles are added only when the list is not limited to a real group and the
            // mode is not SocialGroup. For example, RoleGroupID 5 never gets them, while -2 with
            // SecurityRole mode does.
            if (RoleGroupID < 0 && securityMode !=SecurityMode.SocialGroup) {
                if (ShowUnauthenticatedUsers) roles.Add(new RoleInfo() { RoleID = int.Parse(Globals.glbRoleUnauthUser), RoleName = Globals.glbRoleUnauthUserName });
                if (ShowAllUsers) roles.Add(new RoleInfo() { RoleID = int.Parse(Globals.glbRoleAllUsers), RoleName = Globals.glbRoleAllUsersName });
            }
            // Sorting uses the raw RoleName, so the displayed localized names may not appear in
            // alphabetical order.
            return roles.OrderBy(r => r.RoleName).ToList();
        }
        private void SetUpRolesGrid() {
            // Cleared first so that a repeated call does not add the columns twice.
            dgRolesSelection.Columns.Clear();

            // This hidden first column keeps the checkbox column at cell index 1, which
            // UpdateSelectedRoleNames depends on.
            var roleIdColumn = new BoundColumn() { HeaderText = "", DataField = "RoleId", Visible = false };
            dgRolesSelection.Columns.Add(roleIdColumn);

            // The template binds each row's checkbox to RoleDTO.Selected.
            var checkboxColumn = new CheckBoxColumnTemplate() { DataField = "Selected" };
            var templateColumn = new TemplateColumn() { ItemTemplate = checkboxColumn };
            dgRolesSelection.Columns.Add(templateColumn);

            var roleNameColumn = new BoundColumn() { HeaderText = Localization.GetString("RoleName.Header", LocalResourceFile), DataField = "LocalizedRoleName" };
            dgRolesSelection.Columns.Add(roleNameColumn);

            if (ShowDescription) {
                var descriptionColumn = new BoundColumn() { HeaderText = Localization.GetString("Description.Header", LocalResourceFile), DataField = "Description" };
                descriptionColumn.ItemStyle.CssClass = "Description";
                dgRolesSelection.Columns.Add(descriptionColumn);
            }
            if (ShowSecurityModeSelector) {
                var securityModeColumn = new BoundColumn() { HeaderText = Localization.GetString("SecurityMode.Header", LocalResourceFile), DataField = "SecurityMode" };
                dgRolesSelection.Columns.Add(securityModeColumn);
            }
            if (ShowUserCount) {
                var userCountColumn = new BoundColumn() { HeaderText = Localization.GetString("UserCount.Header", LocalResourceFile), DataField = "UserCount" };
                dgRolesSelection.Columns.Add(userCountColumn);
            }
        }

        /// <summary>
        /// Builds a dnnFormItem row with a label and the field, and returns the row so the caller
        /// can toggle its visibility.
        /// </summary>
        private Control AddField(Control parent, string id, WebControl fieldControl) {
            var row = new HtmlGenericControl("div");
            row.Attributes.Add("class", "dnnFormItem");
            var label = new Label();
            label.ID = "pl" + id;
            label.AssociatedControlID = "ctl" + id;
            // The label text is looked up under the label's own ID as the resource key, for
            // example "plRoleGroup" for the id "RoleGroup".
            label.Text = Localization.GetString(label.ID, LocalResourceFile);
            label.Attributes.Add("class", "dnnLabel");
            row.Controls.Add(label);
            row.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
            // Must equal the label's AssociatedControlID, or the label cannot be associated with
            // the field.
            fieldControl.ID = "ctl" + id;
            row.Controls.Add(fieldControl);
            parent.Controls.Add(row);
            return row;
        }
        #endregion

        #region Asp Events
        protected override void CreateChildControls() {
            divRolesSelectionControl = new HtmlGenericControl("div");//placed in a div for easy tweaking with css and javascript
            divRolesSelectionControl.Attributes.Add("class", "AdvancedRolesSelectionGrid");
            // The portal selector needs all three conditions: the flag, a superuser as the current
            // user, and more than one portal.
            if (ShowPortalSelector && ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().IsSuperUser && Portals.Count > 1) {
                ddlPortal = new DropDownList() {
                    AutoPostBack = true,
                    DataTextField = "PortalName",
                    DataValueField = "PortalID"
                };
                AddField(divRolesSelectionControl, "Portal", ddlPortal);
                // Changing the portal only rebinds the role groups here; the grid is rebound later
                // in OnPreRender with the new PortalID.
                ddlPortal.SelectedIndexChanged += ddlPortal_SelectedIndexChanged;
                BindPortals();
            }
            if (ShowRoleGroupSelector) {
                ddlRoleGroup = new DropDownList() {
                    AutoPostBack = true,
                    DataTextField = "RoleGroupName",
                    DataValueField = "RoleGroupID"
                };
                // divRoleGroup has to be assigned before BindRoleGroups runs, because that method
                // sets its visibility.
                divRoleGroup = (HtmlGenericControl)AddField(divRolesSelectionControl, "RoleGroup", ddlRoleGroup);
                BindRoleGroups();
            }
            if (ShowSecurityModeSelector) {
                rblSecurityMode = new RadioButtonList() {
                    AutoPostBack = true,
                    RepeatDirection = RepeatDirection.Horizontal,
                    CssClass = "dnnFormRadioButtons"
                };
                rblSecurityMode.Items.Add(new ListItem(Localization.GetString("SecurityRole", LocalResourceFile), ((int)SecurityMode.SecurityRole).ToString("d")));
                rblSecurityMode.Items.Add(new ListItem(Localization.GetString("SocialGroup", LocalResourceFile), ((int)SecurityMode.SocialGroup).ToString("d")));
                rblSecurityMode.Items.Add(new ListItem(Localization.GetString("Both", LocalResourceFile), ((int)SecurityMode.Both).ToString("d")));
                // Starts on SecurityRole, matching the getter's default when nothing is selected.
                rblSecurityMode.SelectedValue = ((int)SecurityMode.SecurityRole).ToString("d");
                AddField(divRolesSelectionControl, "SecurityMode", rblSecurityMode);
            }
            // Using RoleName as the DataKeyField lets UpdateSelectedRoleNames get each row's role
            // name from DataKeys.
            dgRolesSelection = new DataGrid() {
                AutoGenerateColumns = false,
                CellSpacing = 0,
                GridLines = GridLines.None,
                DataKeyField = "RoleName",
                CssClass = "dnnGrid"
            };
            dgRolesSelection.FooterStyle.CssClass = "dnnGridFooter";
            dgRolesSelection.HeaderStyle.CssClass = "dnnGridHeader";
            dgRolesSelection.ItemStyle.CssClass = "dnnGridItem";
            dgRolesSelection.AlternatingItemStyle.CssClass = "dnnGridAltItem";
            dgRolesSelection.ID = "ctlRoles";
            divRolesSelectionControl.Controls.Add(dgRolesSelection);
            litNoMatches = new LiteralControl(Localization.GetString("NoMatchingRoles", LocalResourceFile)) { Visible = false };
            divRolesSelectionControl.Controls.Add(litNoMatches);
            // Columns are built from the Show flags at creation time, so changing those flags
            // after child controls exist does not change the columns.
            SetUpRolesGrid();
            Controls.Add(divRolesSelectionControl);
            ChildControlsCreated = true;
        }
        protected override void OnPreRender(EventArgs e) {
            // Binding happens after postback events, so any selector change made during this
            // request is reflected in the grid.
            BindData();
        }
        protected override object SaveViewState() {
            // Reading the getter first captures the checkbox states before the array is stored.
            ViewState["SelectedRoleNames"] = SelectedRoleNames.ToArray();
            return base.SaveViewState();
        }
        protected override void LoadViewState(object savedState) {
            base.LoadViewState(savedState);
            // Restores the selection before any grid items exist, so the later bind can mark the
            // rows from this list.
            if (ViewState["SelectedRoleNames"] != null) _SelectedRoleNames = ((string[])ViewState["SelectedRoleNames"]).ToList();
        }
        private void ddlPortal_SelectedIndexChanged(object sender, EventArgs e) {
            // Clears the cached groups so that RoleGroups reloads them for the newly selected
            // portal's PortalID.
            _RoleGroups = null;
            BindRoleGroups();
        }
        #endregion

        #region Public methods
        protected void UpdateSelections() {
            EnsureChildControls();
            UpdateSelectedRoleNames();
        }

        protected void UpdateSelectedRoleNames() {
            if (dgRolesSelection != null) {
                foreach (DataGridItem item in dgRolesSelection.Items) {
                    // Rows whose checkbox cell has no controls are skipped and leave their
                    // selection unchanged.
                    if (item.Cells[1].Controls.Count > 0) {
                        CheckBox cbSelected = (CheckBox)item.Cells[1].Controls[0];
                        // DataKeys is indexed by ItemIndex, which gives the RoleName that the row
                        // was bound with.
                        UpdateSelectedRoleName((string)dgRolesSelection.DataKeys[item.ItemIndex], cbSelected.Checked);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the name when it is checked and absent, and removes the first matching entry when
        /// it is unchecked. For example, with ["A","B"], ("B", false) gives ["A"] and ("C", true)
        /// gives ["A","B","C"].
        /// </summary>
        protected virtual void UpdateSelectedRoleName(string roleName, bool Selected) {
            bool found = false;
            foreach (string name in _SelectedRoleNames) {
                if (name == roleName) {
                    if (!Selected) {
                        // Removing inside the foreach is followed straight away by break, so
                        // enumeration never continues over the modified list.
                        _SelectedRoleNames.Remove(name);
                    }
                    found = true;
                    break;
                }
            }
            if (!found && Selected) _SelectedRoleNames.Add(roleName);
        }

        #endregion
    }
}
