namespace TM1.State
{
    public static class AppState
    {
        /// <summary>
        /// True while no ticketing session is under way.
        /// </summary>
        public static bool IsIdle = true;
    }
}
