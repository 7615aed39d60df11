namespace VeltaTo
{
    public partial class TAStyle
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
