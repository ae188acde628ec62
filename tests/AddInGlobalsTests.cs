/*
 * Checks that AddInGlobals.ThisAddIn can be set only once. A RealProxy over IAddIn, whose every
 * call throws, supplies an add-in object without the host application. The test sets one add-in
 * and expects the same instance back, expects a second assignment to throw NotSupportedException,
 * and expects the first add-in to remain in place.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Xunit;
using ZenreZo;

namespace Tests
{
    public class AddInGlobalsTests
    {
        /// <summary>
        /// Word, which hands the add-in in, cannot run here: any call on this one fails.
        /// </summary>
        private class NoWord : RealProxy
        {
            public NoWord() : base(typeof(IAddIn))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public void TheAddInIsSetOnce()
        {
            // GetTransparentProxy returns an object typed as IAddIn, so the cast succeeds even
            // though no class implements the interface.
            IAddIn addIn = (IAddIn)new NoWord().GetTransparentProxy();

            AddInGlobals.ThisAddIn = addIn;

            Assert.Same(addIn, AddInGlobals.ThisAddIn);
            Assert.Throws<NotSupportedException>(() => AddInGlobals.ThisAddIn = (IAddIn)new NoWord().GetTransparentProxy());
            Assert.Same(addIn, AddInGlobals.ThisAddIn);
        }
    }
}
