/*
 * Extends Nancy's default bootstrapper, keeping the default internal configuration and adding no
 * registrations to the application container.
 */
using Nancy;
using Nancy.Bootstrapper;
using Nancy.TinyIoc;

public class Bootstrapper : DefaultNancyBootstrapper
{
    public Bootstrapper()
    {
    }

    protected override NancyInternalConfiguration InternalConfiguration
    {
        get
        {
            return NancyInternalConfiguration.Default;
        }
    }

    protected override void ConfigureApplicationContainer(TinyIoCContainer container)
    {
        
    } 

}
