/*
 * Two private holders carry mutable state: a nullable bool result, and a thread-start worker
 * paired with an exception field.
 */
using System;
using System.Threading;

static partial class Closures
        {
            private sealed class BoolHolder
            { 
              public bool? result;
            }
            private sealed class ThreadHolder
            { 
                public ThreadStart worker; 
                public Exception error;
            }
        }
