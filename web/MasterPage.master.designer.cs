public partial class MasterPage
{
    protected global::System.Web.UI.WebControls.Label ServerName;

    protected global::System.Web.UI.WebControls.Label ServerTime;

    protected global::System.Web.UI.WebControls.TreeView tvMM;

    protected global::System.Web.UI.WebControls.Label CopyRight;
}
