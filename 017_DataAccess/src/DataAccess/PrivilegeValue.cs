namespace DataAccess
{
    /// <summary>
    /// The value a user's privilege holds in a PrivilegeDescriptor: N (not granted, a catalog's
    /// default), Y (granted), None (the empty map's answer for every privilege) or Inherited (a map
    /// that holds no entry for it).
    /// </summary>
    internal enum PrivilegeValue
    {
        None,
        N,
        Y,
        Inherited
    }
}
