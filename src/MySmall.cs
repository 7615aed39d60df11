using System.Web.UI;
using System.Web.UI.WebControls;

namespace VeltaTo
{
    /// <summary>
    /// Label rendered as &lt;small&gt;, used for the messages under the form fields.
    /// </summary>
    public class MySmall : Label
    {
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Small; }
        }
    }
}
