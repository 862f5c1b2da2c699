// Stand-in for Castle ActiveRecord's record base classes, which no registry here serves.
// The finders hand the querying to NHibernate through the session of the current SessionScope,
// or through a session of their own outside one.
using System;
using NHibernate;
using NHibernate.Criterion;

namespace Castle.ActiveRecord
{
    /// <summary>
    /// Root of every record; typeof(ActiveRecordBase) names the one database.
    /// </summary>
    [Serializable]
    public abstract class ActiveRecordBase
    {
        /// <summary>
        /// Runs the query on the scope's session, or on a session opened and closed for this call.
        /// </summary>
        protected internal static TResult Execute<TResult>(Func<ISession, TResult> query)
        {
            SessionScope scope = SessionScope.Current;

            if (scope != null)
            {
                return query(scope.Session);
            }

            using (ISession session = ActiveRecordStarter.SessionFactory.OpenSession())
            {
                return query(session);
            }
        }
    }

    /// <summary>
    /// Typed finders over the records of T.
    /// </summary>
    [Serializable]
    public abstract class ActiveRecordBase<T> : ActiveRecordBase where T : class
    {
        public static T[] FindAll(params ICriterion[] criteria)
        {
            return Execute(session => List(session, criteria, new Order[0], 0));
        }

        public static T[] FindAll(params Order[] orders)
        {
            return Execute(session => List(session, new ICriterion[0], orders, 0));
        }

        /// <summary>
        /// The first record that meets the criteria, or null when none does.
        /// </summary>
        public static T FindFirst(params ICriterion[] criteria)
        {
            T[] found = Execute(session => List(session, criteria, new Order[0], 1));
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// Throws ObjectNotFoundException when no record has that key.
        /// </summary>
        public static T Find(object id)
        {
            T found = Execute(session => session.Get<T>(id));

            if (found == null)
            {
                throw new ObjectNotFoundException(id, typeof(T));
            }

            return found;
        }

        private static T[] List(ISession session, ICriterion[] criteria, Order[] orders, int maxResults)
        {
            ICriteria query = session.CreateCriteria(typeof(T));

            foreach (ICriterion criterion in criteria)
            {
                query.Add(criterion);
            }

            foreach (Order order in orders)
            {
                query.AddOrder(order);
            }

            if (maxResults > 0)
            {
                query.SetMaxResults(maxResults);
            }

            return new System.Collections.Generic.List<T>(query.List<T>()).ToArray();
        }
    }
}
