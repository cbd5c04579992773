/*
 * Base pages for the admin area. ErpSessionBase keeps the login in session: SetUserLogin stores
 * USER_ID, USER_NAME and LAST_ACCESS_TIME, then builds the set of allowed module names in
 * Session["Access"]. OnLoad sends a caller without a valid session to the login page, and
 * OnPreRender sends a page whose ModuleName is not in that set to an error page. ErpBase adds
 * header and footer filling for Literal controls placed directly on the page.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using RALDATIA.Model;
using RALDATIA.Business;
using System.Collections.Specialized;
using System.Configuration;
using System.Web;
using System.Web.UI.WebControls;

namespace RALDATIA.PageBase
{
    public class ErpSessionBase : Page
    {
        /// <summary>
        /// Stays -1 on pages that skip the session check.
        /// </summary>
        public int UserID = -1;
        public string UserName;

        public ErpSessionBase() { }
        protected override void OnLoad(EventArgs e)
        {
            // Pages whose file path contains index.aspx skip the session check, so the redirect
            // target can load without a login; the query string does not count.
            if (Request.FilePath.IndexOf("index.aspx") < 0)
            {
                // A missing or expired session sends the caller to the login page before UserID
                // and UserName are read.
                if (!CheckUserAuth(5))
                {
                    base.Response.Redirect("/admin/index.aspx");
                    return;
                }
                this.UserID = (int)Session["USER_ID"];
                this.UserName = (string)Session["USER_NAME"];
            }

            base.OnLoad(e);
        }
        protected override void OnPreRender(EventArgs e)
        {
            // Each page must set ModuleName before this runs. A null name, or one missing from
            // Session["Access"], redirects, except the name "Index", which passes without any
            // access entry.
            if ((ModuleName == null || !CheckAccess(ModuleName)) && ModuleName != "Index") { base.Response.Redirect("/admin/error.htm"); }

            base.OnPreRender(e);
        }
        public int SetUserLogin(string loginName, string password)
        {
           
            // Any result above 0 is a user id. A result of 0 or below is returned unchanged, while
            // success always returns 1 rather than the id.
            int userID = AdminUser.UserLogin(loginName, password);
            if (userID > 0)
            {
                this.SetUserAuth(userID, loginName);
                AdminUserInfo admin = AdminUser.GetUser(userID);
                // The access set is rebuilt on each login from the admin's GroupID and replaces
                // the previous one in session.
                this.InitGroupAccess(admin.GroupID);
                return 1;
            }
            else { return userID; }
        }
        public void Logout() { this.Session.RemoveAll(); }
        private void SetUserAuth(int userID, string userName)
        {
            this.Session["USER_ID"] = userID;
            this.Session["USER_NAME"] = userName;
            this.Session["LAST_ACCESS_TIME"] = DateTime.Now;
        }
        private bool CheckUserAuth(int expireHour)
        {
            if (this.Session["USER_ID"] == null) { return false; }
            DateTime lastTime = (DateTime)this.Session["LAST_ACCESS_TIME"];
            // LAST_ACCESS_TIME is written only in SetUserAuth, so the window runs from login. With
            // expireHour 5, a login at 09:00 passes until 14:00, and a request at 14:01 clears the
            // keys and fails.
            if (lastTime < DateTime.Now.AddHours(-expireHour))
            {
                this.Session.Remove("USER_ID");
                this.Session.Remove("LAST_ACCESS_TIME");
                return false;
            }
            return true;
        }
        public string ModuleName;
        private bool CheckAccess(string moduleName)
        {
            HashSet<string> access = (HashSet<string>)Session["Access"];
            if (access == null) return false;
            if (access.Contains(moduleName)) return true; return false;
        }
        private void InitGroupAccess(int groupID)
        {
            HashSet<string> access = new HashSet<string>();
            // The GetGroup section maps group_<id> to a comma list of keys, and AccessAll maps
            // each key to a module name. For example, group_2 = "k1,k2" with only k1 present in
            // AccessAll adds just k1's module, because unmapped keys add nothing. A group with no
            // entry gets an empty set, so every page except ModuleName "Index" redirects to the
            // error page.
            NameValueCollection group = (NameValueCollection)ConfigurationManager.GetSection("AccessGroup/GetGroup");
            string key = "group_" + groupID;
            if (group[key] != null)
            {
                string[] list = group[key].Split(new char[] { ',' });
                for (int index = 0; index < list.Length; index++)
                {
                    NameValueCollection acc = (NameValueCollection)ConfigurationManager.GetSection("AccessGroup/AccessAll");
                    string[] keys = acc.AllKeys;
                    foreach (string s in keys)
                    {
                        if (s == list[index]){access.Add(acc[s]);break;}
                    }
                }
            }
            Session["Access"] = access;
        }
    }
    public class ErpBase : ErpSessionBase
    {
        public string InitJsScript = null;
        public string[] CssFiles = new string[] { };
        public string[] JsFiles = new string[] { };

        public string PageTitle = "Admin Panel";

        protected override void OnPreRender(EventArgs e)
        {
            if (Page.Controls.Count > 0)
            {
                // Only top-level controls of the page are scanned, so a header or footer Literal
                // inside a form or other container is not filled.
                foreach (Control item in Page.Controls)
                {
                    if (item is Literal)
                    {
                        Literal litC = (Literal)item;

                        switch (litC.ID.ToString())
                        {
                            case "ltlCommonHeader":
                                ErpHelper.SetCommonHeader(litC, this);
                                break;
                            case "ltlCommonFooter":
                                ErpHelper.SetCommonFooter(litC, this);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // The base call runs the module access check after the literals are filled.
            base.OnPreRender(e);
        }
    }
}
