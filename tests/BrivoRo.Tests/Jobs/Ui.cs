using System;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Builds UI objects as a scene holds them: components added while inactive, serialized fields wired, then activated; and picks
    /// options in the canvas's selector pop-up, clicks world bubbles and points at and clicks cells as the player does.</summary>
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

        /// <summary>The camera, as the camera rig puts it, at <paramref name="offset"/> from <paramref name="target"/> and looking at it.</summary>
        public static void LookAt(Vector3 target, Vector3 offset)
        {
            Camera.main.transform.position = target + offset;
            Camera.main.transform.rotation = Quaternion.LookRotation(-offset);
        }

        /// <summary>The player's pointer, through the camera put over a world bubble, released on the bubble's shape, and a frame passes.</summary>
        public static void Click(Bubble bubble)
        {
            var shape = bubble.transform.TransformPoint(bubble.GetComponent<BoxCollider>().center);
            LookAt(shape, new Vector3(0, 10, -5));
            Point(shape);
            Press(Mouse.current.press);
        }

        /// <summary>Moves the pointer over a cell of the level (a few pixels off with <paramref name="nudge"/>) and lets a frame pass.</summary>
        public static void Point(Level level, Vec2Int cell, float nudge = 0) =>
            Point(level.View.CellToWorldGroundPosition(cell, GroundCoordinateTypes.Floor), nudge);

        private static void Point(Vector3 world, float nudge = 0)
        {
            Mouse.current.position.SetValue((Vector2)Camera.main.WorldToScreenPoint(world) + Vector2.one * nudge);
            GameFixture.RunFrames(1);
        }

        public static void Click(Level level, Vec2Int cell, ButtonControl button = null)
        {
            Point(level, cell);
            Press(button ?? Mouse.current.press);
        }

        public static void Press(ButtonControl button)
        {
            button.Press();
            button.Release();
            GameFixture.RunFrames(1);
        }

        /// <summary>The player opens a button's selector pop-up and picks its option <paramref name="index"/>.</summary>
        public static void Choose(AnimoButtonElement button, int index)
        {
            button.Button.onClick.Invoke();
            Assert.Same(button, AnimoUI.Instance.SelectorPopUp.Source);
            GameFixture.RunFrames(1);
            AnimoUI.Instance.SelectorPopUp.Buttons[index].Button.onClick.Invoke();
            GameFixture.RunFrames(1);
        }
    }
}
