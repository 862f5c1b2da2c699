// Stand-in for Castle ActiveRecord's session scope, which no registry here serves.
using System;
using NHibernate;

namespace Castle.ActiveRecord
{
    public enum FlushAction
    {
        Auto,
        Never
    }

    /// <summary>
    /// Inside a scope every finder on this thread shares one NHibernate session, opened on first
    /// use and closed, after a flush when the action is Auto, when the scope is disposed.
    /// </summary>
    public class SessionScope : IDisposable
    {
        [ThreadStatic]
        private static SessionScope _Current;

        private readonly SessionScope _Parent;
        private readonly FlushAction _FlushAction;
        private ISession _Session;

        public SessionScope() : this(FlushAction.Auto)
        {
        }

        public SessionScope(FlushAction flushAction)
        {
            _FlushAction = flushAction;
            _Parent = _Current;
            _Current = this;
        }

        internal static SessionScope Current
        {
            get { return _Current; }
        }

        internal ISession Session
        {
            get
            {
                if (_Session == null)
                {
                    _Session = ActiveRecordStarter.SessionFactory.OpenSession();
                }

                return _Session;
            }
        }

        public void Dispose()
        {
            _Current = _Parent;

            if (_Session != null)
            {
                if (_FlushAction == FlushAction.Auto)
                {
                    _Session.Flush();
                }

                _Session.Dispose();
                _Session = null;
            }
        }
    }
}
