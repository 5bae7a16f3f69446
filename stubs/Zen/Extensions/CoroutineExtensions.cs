// Stand-in for the Zen library (coroutine helpers): run an action later on a behaviour's coroutines.
using System;
using System.Collections;
using UnityEngine;

namespace Zen.Lib
{
    public static class CoroutineExtensions
    {
        public static Coroutine Delay(this MonoBehaviour owner, float seconds, Action action) =>
            owner.StartCoroutine(Run(new WaitForSeconds(seconds), action));

        public static Coroutine EndOfFrame(this MonoBehaviour owner, Action action) =>
            owner.StartCoroutine(Run(new WaitForEndOfFrame(), action));

        public static Coroutine When(this MonoBehaviour owner, Func<bool> condition, Action action) =>
            owner.StartCoroutine(Run(new WaitUntil(condition), action));

        private static IEnumerator Run(object wait, Action action)
        {
            yield return wait;
            action();
        }
    }
}
