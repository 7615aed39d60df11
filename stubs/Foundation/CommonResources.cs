// Stand-in for the maker's library Foundation: the common parts of every page, as plain HTML.
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.WebControls;
using GARMENIX.Translation.Core;

namespace Foundation
{
    /// <summary>An item of the side and mobile menus.</summary>
    public class MenuItem
    {
        public MenuItem(string text, string tooltip, string url, string icon, bool visible, bool showIcon)
        {
            Text = text;
            Tooltip = tooltip;
            Url = url;
            Icon = icon;
            Visible = visible;
            ShowIcon = showIcon;
        }

        public string Text { get; private set; }
        public string Tooltip { get; private set; }
        public string Url { get; private set; }
        public string Icon { get; private set; }
        public bool Visible { get; private set; }
        public bool ShowIcon { get; private set; }
    }

    public static class CommonResources
    {
        public static string GetHeadContent(string title)
        {
            return String.Format("<meta charset=\"utf-8\" /><title>{0}</title>", title);
        }

        /// <summary>The top bar: the application, the user and the sign-out link.</summary>
        public static string GetTopNavBar(string user, string signOut, string applicationName)
        {
            return String.Format("<nav class=\"top-bar\"><span class=\"name\">{0}</span> <span class=\"user\">{1}</span> <a href=\"Logout.aspx\">{2}</a></nav>",
                applicationName, user, signOut);
        }

        public static string GetSideNavBar(List<MenuItem> items)
        {
            return String.Format("<ul class=\"side-nav\">{0}</ul>", Items(items));
        }

        public static string GetMobileNavBar(List<MenuItem> items, string options)
        {
            return String.Format("<ul class=\"mobile-nav\">{0}{1}</ul>", Items(items), options);
        }

        /// <summary>The options part of the mobile menu, titled by the text Options of the given form.</summary>
        public static string OptionsString(string application, string form)
        {
            StringsContainer container = new StringsContainer(application, form, Cfg.DefaultLanguage, Cfg.GARMENIXConnectionString);
            container.Load();
            return String.Format("<li class=\"options\">{0}</li>", container.GetValue("Options"));
        }

        public static string GetHeading(string text, int level, bool centered)
        {
            return String.Format("<h{0}{1}>{2}</h{0}>", level, centered ? " class=\"text-center\"" : String.Empty, text);
        }

        public static string GetLeftHeading(string text)
        {
            return String.Format("<label class=\"left\">{0}</label>", text);
        }

        public static Label GetLabelWithTooltip(string text, string tooltip)
        {
            return new Label { Text = text, ToolTip = tooltip };
        }

        private static string Items(List<MenuItem> items)
        {
            StringBuilder html = new StringBuilder();
            foreach (MenuItem item in items)
            {
                if (item.Visible)
                {
                    html.AppendFormat("<li><a href=\"{0}\" title=\"{1}\">{2}{3}</a></li>", item.Url, item.Tooltip,
                        item.ShowIcon ? String.Format("<i class=\"{0}\"></i> ", item.Icon) : String.Empty, item.Text);
                }
            }
            return html.ToString();
        }
    }
}
