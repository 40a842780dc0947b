// Stand-in for UnityEngine.UnityException (Unity engine): the exception type the game throws when its own data is inconsistent.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }

        public UnityException(string message) : base(message) { }
    }
}
