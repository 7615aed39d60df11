namespace VeltaTo
{
    public partial class UserSetting
    {
        protected global::System.Web.UI.WebControls.Literal HeadContent;
        protected global::System.Web.UI.WebControls.Literal MobileNavbar;
        protected global::System.Web.UI.WebControls.Literal TopNavBar;
        protected global::System.Web.UI.WebControls.Literal SideNavBar;
        protected global::System.Web.UI.WebControls.Literal MainHeading;
        protected global::System.Web.UI.HtmlControls.HtmlForm form;
        protected global::System.Web.UI.WebControls.Literal SubHeadCurrentPassword;
        protected global::System.Web.UI.WebControls.PlaceHolder phCurrentPasswordWithToolTip;
        protected global::System.Web.UI.WebControls.Literal ltCurrentPassword;
        protected global::System.Web.UI.WebControls.TextBox tbCurrentPassword;
        protected global::VeltaTo.MySmall lblCurrentPasswordError;
        protected global::System.Web.UI.WebControls.Literal SubHeadLoginName;
        protected global::System.Web.UI.WebControls.PlaceHolder phUserNameWithToolTip;
        protected global::System.Web.UI.WebControls.Literal ltUserName;
        protected global::System.Web.UI.WebControls.TextBox tbLoginName;
        protected global::System.Web.UI.WebControls.PlaceHolder phRepeatUserNameWithToolTip;
        protected global::System.Web.UI.WebControls.Literal ltRepeatUserName;
        protected global::System.Web.UI.WebControls.TextBox tbRetypeLoginName;
        protected global::VeltaTo.MySmall lblRetypeLoginNameError;
        protected global::System.Web.UI.WebControls.Literal SubHeadPassword;
        protected global::System.Web.UI.WebControls.PlaceHolder phPasswordWithToolTip;
        protected global::System.Web.UI.WebControls.Literal ltPassword;
        protected global::System.Web.UI.WebControls.TextBox tbPassword;
        protected global::System.Web.UI.WebControls.PlaceHolder phRetypePasswordWithToolTip;
        protected global::System.Web.UI.WebControls.Literal ltRetypePassword;
        protected global::System.Web.UI.WebControls.TextBox tbRetypePassword;
        protected global::VeltaTo.MySmall lblRetypePasswordError;
        protected global::System.Web.UI.WebControls.LinkButton submitBtn;
    }
}
