// Stand-in for the engine's reference assembly (UnityEngine): declarations only, the members that
// the compiler recognises and that the README's example and the tests use. Nothing here runs.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Every method and property here except Vector3's constructor throws NotSupportedException,
    /// unlike Unity, where == on Object also treats a destroyed object as null, Time.deltaTime
    /// gives the last frame's seconds and Debug.Log writes to the console.
    /// </summary>
    public class Object
    {
        public static bool operator ==(Object x, Object y) => throw new NotSupportedException();

        public static bool operator !=(Object x, Object y) => throw new NotSupportedException();

        public override bool Equals(object other) => throw new NotSupportedException();

        public override int GetHashCode() => throw new NotSupportedException();
    }

    public class Component : Object
    {
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class GameObject : Object
    {
    }

    public class Transform : Component
    {
        public void Rotate(float xAngle, float yAngle, float zAngle) => throw new NotSupportedException();
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class Time
    {
        public static float deltaTime => throw new NotSupportedException();
    }

    public static class Debug
    {
        public static void Log(object message) => throw new NotSupportedException();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
