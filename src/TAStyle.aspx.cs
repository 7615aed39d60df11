/*
 * Serves a CSS stylesheet built from the status list, with one ".panel.taStyle{Id}" rule per
 * status setting its text and background colours, plus a fixed taStyleUnknown rule. The status
 * rows in Default.aspx use these class names.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Foundation;
using GARMENIX400nAdministrator.Core;
using GARMENIX400nAdministrator.Database;
using GARMENIX400nDochazka.Core;
using System.Web.SessionState;

namespace VeltaTo
{
    public partial class TAStyle : System.Web.UI.Page
    {       
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Clear();
            Response.ClearHeaders();
            // nastavení typu obsahu stránky
            Response.AddHeader("Content-Type", "text/css");

            IDDatabase database = new IDDatabase(Cfg.GARMENIXConnectionString, false);
            database.Open();

            
            List<IDStatus> statusList = App.GetIDStatusList(database);
            String response = String.Empty;
            
            foreach (var status in statusList)
            {
                // Doubled braces produce literal CSS braces in String.Format. The stored colours
                // are written after a "#".
                response += String.Format(@" .panel.taStyle{0} {{ color:#{1}; background:#{2}; }} ", status.Id, status.TextColor, status.BackgroundColor);
            }

            response += @" .panel.taStyleUnknown { color:#FFFFFF; background:#008CBA; } ";

            // výstup
            Response.Write(response);
            Response.Flush();
            // Ending the response here stops the page's own markup from being appended to the CSS.
            Response.End();
        }
    }
}
