using System;
using UnityEngine;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Builds UI objects as a scene holds them: components added while inactive, serialized fields wired, then activated.</summary>
    internal static class Ui
    {
        public static T Make<T>(string name, Transform parent = null, bool activate = true, params (string field, object value)[] wiring) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            var c = go.AddComponent<T>();
            foreach (var (field, value) in wiring)
            {
                Set(c, field, value);
            }
            go.SetActive(activate);
            return c;
        }

        public static T Child<T>(Component parent, string name) where T : Component => Make<T>(name, parent.transform);

        public static void Set(object target, string field, object value) => Example.MainScene.Set(target, (field, value));

        public static T Get<T>(object target, string field) =>
            (T)(Example.MainScene.Field(target.GetType(), field) ?? throw new MissingFieldException(target.GetType().Name, field)).GetValue(target);
    }
}
