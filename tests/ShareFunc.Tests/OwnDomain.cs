using System;

namespace ShareFunc.Tests {
    /// <summary>
    /// ClientID and Page turn Mono's ConfigurationManager to web configuration for the whole AppDomain:
    /// the Web Forms tests run each in a domain of its own, so the app config stays for the rest.
    /// Given applicationBase, the domain loads the assemblies from that folder instead.
    /// </summary>
    public class OwnDomain : MarshalByRefObject {
        public static void Run(CrossAppDomainDelegate test, string applicationBase = null) {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            if (applicationBase != null) setup.ApplicationBase = applicationBase;
            var domain = AppDomain.CreateDomain("web", null, setup);
            try {
                var runner = (OwnDomain)domain.CreateInstanceAndUnwrap(typeof(OwnDomain).Assembly.FullName, typeof(OwnDomain).FullName);
                var failure = runner.Invoke(test);
                if (failure != null) throw new Exception(failure);
            } finally {
                AppDomain.Unload(domain);
            }
        }

        public string Invoke(CrossAppDomainDelegate test) {
            try {
                test();
                return null;
            } catch (Exception e) {
                return e.ToString();
            }
        }
    }
}
