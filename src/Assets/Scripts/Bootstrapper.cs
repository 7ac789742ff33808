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
            var ret = NancyInternalConfiguration.Default;
            return ret;
        }
    }

    protected override void ConfigureApplicationContainer(TinyIoCContainer container)
    {
        
    } 

}
