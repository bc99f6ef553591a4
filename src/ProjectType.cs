/*
 * Kinds of installable project a ProjectSelection can describe.
 */
namespace ObnoZa
{
    public enum ProjectType
    {
        Addon,
        Application,
        WebDashboard
    }
}
