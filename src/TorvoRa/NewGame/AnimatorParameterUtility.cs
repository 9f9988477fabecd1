using UnityEngine;

namespace TorvoRa.NewGame
{
    public static class AnimatorParameterUtility
    {
        /// <summary>
        /// True when the animator's controller declares a parameter with this hash and type. A null
        /// animator, or one without a controller, has none.
        /// </summary>
        public static bool HasParameter(Animator animator, int hash, AnimatorControllerParameterType type)
        {
            if (animator == null || animator.runtimeAnimatorController == null)
            {
                return false;
            }

            var parameters = animator.parameters;
            for (var i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].nameHash == hash && parameters[i].type == type)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
