namespace EvdeFen.Sql {
using System;

/// <summary>
/// A literal keeps its raw text only; it is never evaluated to a real value, so callers read the
/// text through GetLiteralValue.
/// </summary>
public class SqlLiteralExpression : SqlExpression {

    // Constructor
    public SqlLiteralExpression(String literalValue) {
      this.fValue = literalValue;
    }

    // Is expression evaluatable
    public override Boolean IsEvaluatable() {
      // Returning false tells callers not to rely on Evaluate for this node.
      return false;
    }

    // Evaluate this expression
    public override SqlValue Evaluate() {
      // Always yields the shared null value whatever the text holds.
      return SqlValue.GetNullValueInstance();
    }

    // Clone this expression
    public override Object Clone() {
      return (Object)new SqlLiteralExpression(this.fValue);
    }

    // Copy object data
    override protected void Copy(SqlExpression obj) {
    }

    #region Get Methods

    // Get expression value
    public String GetLiteralValue() {
      return this.fValue;
    }

    #endregion

    #region Private Data Members

    private String fValue;

    #endregion
  } // class SqlLiteralExpression
} // namespace EvdeFen.Sql
