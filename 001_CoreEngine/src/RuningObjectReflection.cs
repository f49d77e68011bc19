/*
 * Pairs a delegate with its call arguments so WaitingHelper.Wait can pass one object to the
 * waiting dialog or invoke it directly.
 */
using System;

namespace CoreEngine
{
    public class RuningObjectReflection
    {
        /// <summary>
        ///     Creates instance of RuningObjectReflection
        /// </summary>
        public RuningObjectReflection(Delegate action)
            : this(action, null)
        {
        }

        /// <summary>
        ///     Creates instance of RuningObjectReflection
        /// </summary>
        public RuningObjectReflection(Delegate action, object[] args)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            Action = action;
            // Null args become an empty array, so Args is never null.
            Args = args ?? new object[0];
        }

        public Delegate Action { get; private set; }
        public object[] Args { get; private set; }
    }
}
