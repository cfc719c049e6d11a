namespace Boost
{
    // Lets you intercept control from an existing target, and then return control to it
    class ControlIntercept : IControllable
    {
        public IControllable Intercept
        {
            get;
            set;
        }

        public IControllable Target
        {
            get;
            set;
        }

        /// <summary>
        /// Intercept is tried first and, when it handles the input, Target never sees it; with both
        /// null the input is reported unhandled.
        /// </summary>
        public bool Input(Controller controller)
        {
            // Try to intercept the input
            if (Intercept != null && Intercept.Input(controller))
                return true;

            // Then fall back onto our target
            if (Target != null && Target.Input(controller))
                return true;

            return false;
        }
    }
}
