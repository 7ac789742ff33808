using UnityEngine;
using System;
using System.Reflection;
using Object = System.Object;


//This Class allows code replication up the inheritace chain (all methods up the chain will be called)
//IMPORTANT: To use this method the intermediate classes, and the base classes must inherit from this class
//IMPORTANT: Only works with virtual functions overrides e.g. "virtual void DoWork()" in base class and "override DoWork()" in child class
namespace CascadeInheritance
{
    public class CascadeInherit : MonoBehaviour
    {
        //A cast function to use as c# cant cast like c or c++
        public static T Cast<T>(System.Object o)
        {
            // Throws if o is not a T.
            return (T)o;
        }

        //Call all version of the function in the intheritance chain, this function recurses down the chain
        //m = the current class in the inheritance chain
        //o = the object in question
        //func = the name of the function being called
        protected void CallAllVersions(Type m, Type baseType, Object o, String func)
        {
            // check if we are at the end of the BaseChain and at the beginning of function calls
            if (m != baseType)   
            {
                // m.BaseType gets base class of the current m e.g. class C : class B : class A => m = C, baseType = class A
                // first call is a recursive call and is new-sted until m == baseType
                CallAllVersions(m.BaseType, baseType, o, func);
                // do the actual work per function
                BindingFlags mFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;

                // find the function in metadata and get information
                MethodInfo methodInfo = m.GetMethod(func, mFlags);

                // call the function
                if (methodInfo != null)
                {
                    ((Action)Activator.CreateInstance(typeof(Action), o, methodInfo.MethodHandle.GetFunctionPointer()))();
                }

            }
        }

        //Helper function to check if a function is an override
        public static bool IsOverride(MethodInfo m)
        {
            return m.GetBaseDefinition().DeclaringType != m.DeclaringType;
        }
    }
}
