/*
 * Common base of JsonArray and JsonData: both indexers throw InvalidOperationException unless a
 * subclass overrides the one matching its shape.
 */
using System;

namespace BELROREL.DICOMSDK.ServiceBusMessage.Json
{
    public abstract class JsonValue
    {
        public virtual object this[int index]
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }
        public virtual object this[string key]
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }
    }
}
