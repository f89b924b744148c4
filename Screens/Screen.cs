namespace Screens
{
    /// <summary>
    /// One layer of the screen stack. Creating a screen puts it on top of ScreenStorage, which
    /// gives input and updates to the top screen only and draws every screen from the bottom up.
    /// </summary>
    public abstract class Screen
    {
        public Screen(bool a, bool b, bool c)
        {
            ScreenStorage.PushScreen(this);
        }

        public virtual void Draw(TimeTracker gameTime)
        {
        }

        public virtual void Update(TimeTracker gameTime)
        {
        }

        public virtual void HandleInput(TimeTracker gameTime)
        {
        }

        /// <summary>
        /// Called when the screen above this one is popped, with the text it was popped with.
        /// </summary>
        public virtual void OnRegainFocus(string applicatorInfo)
        {
        }
    }
}
