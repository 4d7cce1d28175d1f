/*
 * An empty marker type; VMClearData carries no fields.
 */
namespace PelviVia.app.api.configuration;
public static class VMConfiguration
{
    public class VMClearData
    {

    }
}
