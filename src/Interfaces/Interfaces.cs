/*
 * Declares the controller contract, whose Start receives the control that Screen.ShowScreen
 * created and its data, and a static holder for one ISessionStats object.
 */
using System;
using System.Windows.Forms;

namespace TM1.Interfaces
{
    public interface IMessage
    {
        void Message(string message);
    }

    public interface IController
    {
        void Start(Control screen, object data);
    }
}

namespace TM1.Interfaces.Session
{
    public interface ISessionStats
    {
        Guid ID { get; }
    }

    public static class SessionStats
    {
        private static ISessionStats _sessionStats;

        public static void SetSessionStatsObject(ISessionStats sessionStats)
        {
            _sessionStats = sessionStats;
        }
    }
}
