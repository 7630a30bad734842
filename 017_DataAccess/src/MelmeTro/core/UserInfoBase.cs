/*
 * Base for user records: holds a name and password fixed by the constructor, and leaves granting
 * and checking privileges, by integer or Privileges value, and cloning to subclasses.
 */
using DataAccess;
using System;

namespace MelmeTro.core
{
  public abstract class UserInfoBase
  {
    protected readonly string _username;
    protected readonly string _pwd;
    internal int AccessLevel;

    public abstract void Grant(int privilege);

    public abstract void Grant(Privileges privilege);

    public abstract bool Authorized(int privilege);

    public abstract bool Authorized(Privileges privilege);

    public abstract UserInfoBase Clone();

    protected UserInfoBase(string username, string pwd)
    {
      this._username = username;
      this._pwd = pwd;
    }

    public string GetName()
    {
      return this._username;
    }

    public string GetPwd()
    {
      return this._pwd;
    }

    internal static Type ResolveType<T0>(T0 type, short key, char salt) where T0 : Type
    {
      // When key XOR salt is 96 this returns the enum's underlying type, which throws if type is
      // not an enum; any other pair yields typeof(RequestState).
      if ((key ^ salt) - 96 == 0)
        return Enum.GetUnderlyingType(type);
      return typeof(RequestState);
    }
  }
}
