/*
 * Configures log4net from a path relative to the working directory, then asserts that
 * DocumentumThunk.GetDocbaseNames returns a non-empty list, so the test fails wherever no docbase
 * is visible.
 */
using NUnit.Framework;
using Selnomex.Dranelia.DocumentumRemotingLayer;
using System.IO;

namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    [TestFixture]
    public class DocumentumThunkTests
    {

        [TestCase]
        public void ListDocbases()
        {
            log4net.Config.XmlConfigurator.Configure(
                            new FileInfo(@"..\App_Data\dctmthunk.logging.config"));
            var d = new DocumentumThunk();
            NUnit.Framework.Assert.IsNotEmpty(d.GetDocbaseNames());
        }
    }
}
