/*
 * Builds a result set with one row per user of a data model, holding the user's name, a stored
 * password with two leading markers removed, and one value per privilege. Users whose stored
 * password lacks either marker are left out. The model comes in through the constructor and is
 * held in a field. A single item builder is reused to assemble each row before the row is added.
 */
using System;

namespace DataAccess {
internal sealed class UserListQuery : QueryResultBuilder {
  /// <summary>
  /// Holds the model given to the constructor; BuildResultSet reads the users from it.
  /// </summary>
  private nsoftware.IPWorks.EWebUpload.ModelHolder modelHolder = new nsoftware.IPWorks.EWebUpload.ModelHolder();

  /// <summary>
  /// The base builder gets null in place of a data source registry; the users come only from the
  /// model stored below.
  /// </summary>
  public UserListQuery(EvdeFen.Sql.SqlQueryStatement _cqs, MelmeTro.core.DataModelBase _cre, EvdeFen.Sql.MetaInfo[] _mdi)
    : base(_cqs, null, _mdi) {
    modelHolder.Model = _cre as MelmeTro.core.DataModelBase;
  }

  /// <summary>
  /// Registers the resource resolver once for the type, before any instance is used.
  /// </summary>
  static UserListQuery() {
    QueryNormalizer2.RegisterResourceResolver();
  }

  public override EvdeFen.Sql.IResultSet BuildResultSet() {
    MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> rows = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>();

    // One builder serves every user; each row is taken from it with BuildItem after its attributes
    // are set.
    var usersRtrAns= new ExtendedItemBuilder();
    
    string[] users = modelHolder.Model.ListUsers();

    foreach (object objectUserName in users) {
      Object objectUser =modelHolder.Model.GetUser(objectUserName as string);
      // The direct cast throws if GetUser returns an object that is not a UserInfoBase.
      Object objectUserPwd =((MelmeTro.core.UserInfoBase)objectUser).GetPwd();
      // Users whose password does not start with the first marker are skipped and add no row.
      if ( !StringMatcher3.StartsWith<string, string>(objectUserPwd as string, ResponseParser.DecodeStringFromTable(5, 851934755, 'ó'), 'Ź', 'ę') ) {
        continue;
      }
      // Cuts off as many leading characters as the first marker has; with a 2-character marker, a
      // 10-character value leaves 8.
      objectUserPwd = MelmeTro.core.j2cs.Converter.GetSubstring((string)objectUserPwd, execmodel.ExistsExecutor.GetLength<String>(ResponseParser.DecodeStringFromTable(7, 851934753, 'Í'), '͝', 'ͩ'));
      
      // After the first cut, the value must start with a second marker, or the user is skipped.
      if ( !StringMatcher3.StartsWith<string, string>((string)objectUserPwd, ReturnValueCommand.DecodeTableEntry(1079432553, 9, 5, 13L), 'ȁ', 'ɡ') ) {
         continue;
      }
      // The second cut uses the length of a different decoded string from the one tested just
      // above.
      objectUserPwd = MelmeTro.core.j2cs.Converter.GetSubstring((object)objectUserPwd as String, execmodel.ExistsExecutor.GetLength<String>(ReturnValueCommand.DecodeTableEntry(1079432548, 26, 8, 4L), 'Ʋ', 'Ɔ'));

      ((ItemBuilder)usersRtrAns)
        .WithAttribute(MelmeTro.core.ConnectionOption.DecodeString(9, 1116057216, 6), (Object)objectUserName as string)
        .WithAttribute(DaemonDataSourceFactory.ResolveName('d', 0, 1485164084, typeof(MelmeTro.core.ConnectionPool)), (Object)objectUserPwd as string)
      
        .WithAttribute(nsoftware.IPWorks.ECertMgr.DecodeString(0, 2, 675244509), ((MelmeTro.core.UserInfoBase)objectUser).Authorized(MelmeTro.core.Privileges.Create_user_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u0010', 278964030):MelmeTro.core.MIMEPart.DecodeString(null, 0, '0', 278925634))
        .WithAttribute(ReturnValueCommand.DecodeTableEntry(1079433070, 9, 3, 8L), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Create_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 3, 'î', 278964030):MelmeTro.core.MIMEPart.DecodeString(null, 3, 'J', 278925633))
        .WithAttribute(MelmeTro.Formatters.toitalic.DecodeString(991494740, '0', 3), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Drop_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 6, '~', 278964027):MelmeTro.core.MIMEPart.DecodeString(null, 6, '4', 278925636))
        .WithAttribute(ResponseParser.DecodeStringAlternate(8, 333553695, '¾'), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Grant_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 0, 'u', 278964029):MelmeTro.core.MIMEPart.DecodeString(null, 2, 'ª', 278925632))
        .WithAttribute(DaemonDataSourceFactory.ResolveName('ï', 2, 1485164062, typeof(CountSource)), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Insert_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 6, '´', 278964027):MelmeTro.core.MIMEPart.DecodeString(null, 0, 'â', 278925634))
        .WithAttribute(nsoftware.IPWorks.ECertMgr.DecodeString(10, 6, 675244492), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Update_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 4, 'à', 278964025):MelmeTro.core.MIMEPart.DecodeString(null, 6, 'Â', 278925636))
        .WithAttribute(ReturnValueCommand.DecodeTableEntry(1079433118, 23, 5, 2L), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Delete_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 3, 'C', 278964030):MelmeTro.core.MIMEPart.DecodeString(null, 5, 'U', 278925639))
        .WithAttribute(MelmeTro.Formatters.toitalic.DecodeString(991494756, 'è', 7), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Alter_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u008C', 278964025):MelmeTro.core.MIMEPart.DecodeString(null, 5, '¥', 278925639))
        .WithAttribute(ResponseParser.DecodeStringAlternate(7, 333553670, '\u0095'), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Show_db_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Y', 278964029):MelmeTro.core.MIMEPart.DecodeString(null, 3, 'T', 278925633))
        .WithAttribute(DaemonDataSourceFactory.ResolveName('º', 8, 1485164058, typeof(AttributeMapHandler)), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Show_view_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 2, '«', 278964031):MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u009A', 278925635))
        .WithAttribute(nsoftware.IPWorks.ECertMgr.DecodeString(9, 6, 675244538), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Execute_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 5, 'n', 278964024):MelmeTro.core.MIMEPart.DecodeString(null, 6, 'H', 278925636))
        .WithAttribute(ReturnValueCommand.DecodeTableEntry(1079433099, 10, 2, 3L), (objectUser as MelmeTro.core.UserInfoBase).Authorized(MelmeTro.core.Privileges.Grant_priv)?MelmeTro.core.MIMEPart.DecodeString(null, 0, 'ñ', 278964029):MelmeTro.core.MIMEPart.DecodeString(null, 6, 'Ó', 278925636));
        
      // The chain above sets the user name, the stripped password, and one of two values for each
      // privilege, depending on Authorized; Grant_priv feeds two of these attributes.
      rows.Add((usersRtrAns as ItemBuilder).BuildItem());

    }
    
    // The rows are in the order ListUsers returned the names, less the skipped users.
    return new MelmeTro.core.DaemonSysResultSet(this.ColumnInfos, rows, TypeConverter);
  }
}
}
