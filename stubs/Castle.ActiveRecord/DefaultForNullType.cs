// Part of the Castle ActiveRecord stand-in: NHibernate type for a value-type member whose column
// may be NULL (Character_Maximum_Length of an int column, say); NULL loads as the type's default.
using System;
using System.Collections.Generic;
using System.Data.Common;
using NHibernate;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.Type;
using NHibernate.UserTypes;

namespace Castle.ActiveRecord
{
    public class DefaultForNullType : IUserType, IParameterizedType
    {
        private NullableType _Type;

        public void SetParameterValues(IDictionary<string, string> parameters)
        {
            _Type = (NullableType) NHibernateUtil.GuessType(Type.GetType(parameters["type"], true));
        }

        public SqlType[] SqlTypes
        {
            get { return new[] { _Type.SqlType }; }
        }

        public Type ReturnedType
        {
            get { return _Type.ReturnedClass; }
        }

        public bool IsMutable
        {
            get { return false; }
        }

        public new bool Equals(object x, object y)
        {
            return object.Equals(x, y);
        }

        public int GetHashCode(object x)
        {
            return x == null ? 0 : x.GetHashCode();
        }

        public object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner)
        {
            return _Type.NullSafeGet(rs, names[0], session) ?? Activator.CreateInstance(ReturnedType);
        }

        public void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            _Type.NullSafeSet(cmd, value, index, session);
        }

        public object DeepCopy(object value)
        {
            return value;
        }

        public object Replace(object original, object target, object owner)
        {
            return original;
        }

        public object Assemble(object cached, object owner)
        {
            return cached;
        }

        public object Disassemble(object value)
        {
            return value;
        }
    }
}
