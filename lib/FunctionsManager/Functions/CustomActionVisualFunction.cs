using System;

namespace FunctionsManager.Functions
{
    /// <summary>
    /// A function that runs an action instead of opening a workspace (not a VisualFunction).
    /// </summary>
    public class CustomActionVisualFunction : FunctionBase
    {
        private readonly Action customAction;

        public CustomActionVisualFunction(Action customAction)
        {
            if (customAction == null)
                throw new ArgumentNullException("customAction");
            this.customAction = customAction;
        }

        public void ExecuteCustomAction()
        {
            customAction();
        }
    }
}
