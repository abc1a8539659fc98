// Stand-in for Unity's Android Java bridge (UnityEngine.AndroidJavaObject/AndroidJavaClass): there is no Java VM behind it.
using System;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            return NoAnswer<T>(fieldName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return NoAnswer<T>(methodName);
        }

        public void Dispose()
        {
        }

        // With no Java behind, an object answer is a bare stand-in object, a number is 0 and a string is the null device:
        // a path below which no file can exist (so a folder query never finds a file, e.g. MobileController's ".testpurchase").
        static T NoAnswer<T>(string member)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)(Path.DirectorySeparatorChar == '\\' ? "NUL" : "/dev/null");
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(member);
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
