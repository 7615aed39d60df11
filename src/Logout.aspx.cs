using System;
using System.Web.Security;
using System.Web.UI;

namespace VeltaTo
{
    public partial class Logout : System.Web.UI.Page
    {
        // Stránka je zde v podstatě jenom funkční, nezobrazuje se.
        protected void Page_Load(object sender, EventArgs e)
        {
            // Removes the forms-authentication ticket, so Default.aspx no longer sees a logged-in
            // user.
            FormsAuthentication.SignOut();
            Response.Redirect("Default.aspx");
        }
    }
}
