/*
 * Normalizes parsed SQL statements, with one rewriting step per class behind a shared
 * check-then-apply entry point. Callers invoke Normalize, which asks NeedsNormalization
 * (IsNormalizable in every subclass here) and only then runs ApplyNormalization. Each subclass
 * either builds a QryNormalizePipeLine chain and calls Do_normalize with the shared metadata, or
 * wraps the statement in a SqlParser and hands it to a modifier. Errors go into a caller-supplied
 * exception list, which each subclass keeps in a different place.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
  #region Base Class

  /// <summary>
  /// Holds the options and metadata shared by the concrete normalizers. Each subclass constructor
  /// fills at most one of the exception-list fields, and some keep their list elsewhere.
  /// </summary>
  abstract class StatementNormalizerBase
  {
    //
    // Fields
    //
    protected internal readonly NormalizationOptions Options;
    protected internal readonly IDataMetadata Metadata;
    internal IList<Exception> NotCriteriaErrors;
    internal IList<Exception> SubQueryErrors;
    internal IList<Exception> CriteriaErrors;
    internal IList<Exception> TableErrors;
    internal IList<Exception> PlainErrors;
    internal IList<Exception> ImportErrors;

    //
    // Methods
    //
    protected internal StatementNormalizerBase(NormalizationOptions normalization, IDataMetadata metadata)
    {
      this.Options = normalization;
      Metadata = metadata;
    }

    /// <summary>
    /// Only this guard makes the later casts to SqlQueryStatement sound. Calling ApplyNormalization
    /// directly on a non-query statement would fail those casts in the subclasses that perform
    /// them.
    /// </summary>
    public void Normalize(SqlStatement stmt)
    {
      if (NeedsNormalization(stmt))
        ApplyNormalization(stmt);
    }

    /// <summary>
    /// A SqlQueryStatement with a table and two output columns yields true. With a table but zero
    /// columns it yields false. A statement that is not a SqlQueryStatement yields false before its
    /// columns are read. GetColumns is called before the table null check, so it still runs when
    /// the table is null.
    /// </summary>
    protected internal static bool IsNormalizable(SqlStatement subquery)
    {
      if (!(subquery is SqlQueryStatement))
        return false;

      bool hasOutputColumns = false;
      if (subquery.GetColumns().Size() > 0)
        hasOutputColumns = true;

      bool result = false;
      if (subquery.GetTable() == null)
        result = false;
      else if (hasOutputColumns)
        result = true;

      return result;
    }

    public NormalizationOptions GetOptions()
    {
      return this.Options;
    }

    //
    // Abstract Methods
    //
    protected internal abstract void ApplyNormalization(SqlStatement stmt);
    protected internal abstract bool NeedsNormalization(SqlStatement stmt);
  }

  #endregion

  #region Base Pipelines

  sealed class ImplicitJoinNormalizer : StatementNormalizerBase
  {
    IList<Exception> errors;

    /// <summary>
    /// Unlike the other subclasses, this one takes its option from the caller, and it keeps the
    /// exception list in its own field for whichever JoinTypeNormalizer gets built.
    /// </summary>
    public ImplicitJoinNormalizer(NormalizationOptions normalization, IDataMetadata metadata, IList<Exception> exceptions) : base(normalization, metadata)
    {
      this.errors = exceptions;
    }

    protected internal override void ApplyNormalization(SqlStatement stmt)
    {
      QryNormalizePipeLine pipe = null;

      //local scope
      {
        // The join type comes from comparing Options with each implicit-join option. For example,
        // ImplicitNaturalJoin produces a JoinTypeNormalizer for JoinType.NATURAL with no next
        // stage.
        if (NormalizationOptions.ImplicitCrossJoin == Options)
        {
          pipe = new JoinTypeNormalizer(null, errors, JoinType.CROSS);
        }
        else if (NormalizationOptions.ImplicitNaturalJoin == Options)
        {
          pipe = new JoinTypeNormalizer(null, errors, JoinType.NATURAL);
        }
        else if (NormalizationOptions.ImplicitCommaJoin == Options)
        {
          pipe = new JoinTypeNormalizer(null, errors, JoinType.COMMA);
        }
        if (NormalizationOptions.ImplicitInnerJoin == Options)
        {
          pipe = new JoinTypeNormalizer(null, errors, JoinType.INNER);
        }

        // When Options matches none of the four join options, no pipeline exists and the statement
        // is left unchanged.
        if (pipe == null)
          return;
      }

      pipe.Do_normalize((SqlQueryStatement)stmt, Metadata);
    }

    protected internal override bool NeedsNormalization(SqlStatement stmt)
    {
      return IsNormalizable(stmt);
    }
  }

  sealed class TableExpressionNormalizer : StatementNormalizerBase
  {
    private MelmeTro.Formatters.arraymedian.PipelineContext context = new MelmeTro.Formatters.arraymedian.PipelineContext();

    /// <summary>
    /// The option is fixed to TableExprWithQuery, and the caller's list lives in the pipeline
    /// context instead of a base-class field.
    /// </summary>
    public TableExpressionNormalizer(IDataMetadata metadata, IList<Exception> exceptions) : base(NormalizationOptions.TableExprWithQuery, metadata)
    {
      this.context.Errors = exceptions;
    }

    protected internal override void ApplyNormalization(SqlStatement stmt)
    {
      QryNormalizePipeLine master;

      //local scope
      {
        // The stages are built innermost first: QueryNormalizer3 ends the chain,
        // WildcardExpandingNormalizer wraps it and QueryNormalizer2 is the outer stage called
        // below. All three share the same exception list.
        PipelineBase joinType_udtOp = new QueryNormalizer3(null, context.Errors);
        PipelineBase sarg = new WildcardExpandingNormalizer(joinType_udtOp as QryNormalizePipeLine, context.Errors);

        master = new QueryNormalizer2(sarg as QryNormalizePipeLine, context.Errors);
      }

      // Only the outer stage is called here. The inner stages are reachable only through the
      // references passed to the constructors above.
      master.Do_normalize((SqlQueryStatement)stmt, Metadata);
    }

    protected internal override bool NeedsNormalization(SqlStatement stmt)
    {
      return StatementNormalizerBase.IsNormalizable(stmt);
    }
  }

  sealed class SubQueryCriteriaNormalizer : StatementNormalizerBase
  {
    private MelmeTro.core.KeyNotFoundException.SubQueryContext context = new MelmeTro.core.KeyNotFoundException.SubQueryContext();
    public SubQueryCriteriaNormalizer(IDataMetadata metadata, IList<Exception> exceptions) : base(NormalizationOptions.CriteriaWithSubQuery, metadata)
    {
      this.context.Errors = exceptions;
    }

    protected internal override void ApplyNormalization(SqlStatement stmt)
    {
      QryNormalizePipeLine pipe;

      //local scope
      {
        // A new SemiJoinNormalizer with no next stage is built on every call. It receives the
        // CriteriaWithSubQuery option explicitly, along with the context's exception list.
        pipe = new SemiJoinNormalizer(NormalizationOptions.CriteriaWithSubQuery, null, context.Errors);
        ((SemiJoinNormalizer)pipe).Do_normalize((SqlQueryStatement)stmt, Metadata);
      }
    }

    protected internal override bool NeedsNormalization(SqlStatement stmt)
    {
      return StatementNormalizerBase.IsNormalizable(stmt);
    }
  }

  sealed class NotCriteriaNormalizer : StatementNormalizerBase
  {
    public NotCriteriaNormalizer(IDataMetadata metadata, IList<Exception> exceptions) : base(NormalizationOptions.CriteriaWithNot, metadata)
    {
      // The caller's list is stored in the base-class NotCriteriaErrors field, which the catch
      // below writes to.
      NotCriteriaErrors = exceptions;
    }

    protected internal override void ApplyNormalization(SqlStatement stmt)
    {
      ISqlCloneable sspec = new SqlParser(stmt);

      // ConditionRewriter modifies the statement through its SqlParser wrapper. Any exception is
      // recorded in NotCriteriaErrors instead of propagating, so Normalize returns normally even
      // when the rewrite fails.
      try
      {
        new ConditionRewriter().Modify((SqlParser)sspec);
      }
      catch (Exception ex)
      {
        Exception ex2 = ex;
        NotCriteriaErrors.Add(ex2);
      }
    }

    protected internal override bool NeedsNormalization(SqlStatement stmt)
    {
      return StatementNormalizerBase.IsNormalizable(stmt);
    }

    internal static long TimeSpanToDouble(ref System.TimeSpan span, int key1, int key2)
    {
        return span.Ticks;
    }
  }

  sealed class CriteriaNormalizer : StatementNormalizerBase
  {
    private AesManagedCipher.ExceptionListHolder errorHolder = new AesManagedCipher.ExceptionListHolder();

    public CriteriaNormalizer(IDataMetadata metadata, IList<Exception> exceptions) : base(NormalizationOptions.Criteria, metadata)
    {
      // The as-cast of a value already typed IList<Exception> keeps the same reference, so
      // failures below land in the caller's list.
      errorHolder.Exceptions = exceptions as IList<Exception>;
    }

    protected internal override void ApplyNormalization(SqlStatement stmt)
    {
      ISqlCloneable sspec = new SqlParser(stmt);

      // As in NotCriteriaNormalizer, a failure inside CriteriaOrderNormalizer is caught and added
      // to the held list rather than thrown to the caller.
      try
      {
        new App.Messaging.CriteriaOrderNormalizer().Modify((SqlParser)sspec);
      }
      catch (Exception ex)
      {
        Exception ex2 = ex;
        errorHolder.Exceptions.Add(ex2);
      }
    }

    protected internal override bool NeedsNormalization(SqlStatement stmt)
    {
      return StatementNormalizerBase.IsNormalizable(stmt);
    }

    internal sealed class BitBuffer
    {
      //
      // Fields
      //
      internal uint[] Words;
      internal int Length;
    }
  }

  sealed class TableAliasNormalizer : StatementNormalizerBase
  {
    public TableAliasNormalizer(IDataMetadata metadata, IList<Exception> exceptions) : base(NormalizationOptions.ResolveTableAlias, metadata)
    {
      // The supplied list is stored in SubQueryErrors, and the QueryNormalizer2 stage below
      // reports into that same list.
      SubQueryErrors = exceptions;
    }

    protected internal override void ApplyNormalization(SqlStatement stmt)
    {
      // Passing null as the first argument means QueryNormalizer2 has no further stage chained
      // after it.
      QryNormalizePipeLine pipe = new QueryNormalizer2(null, SubQueryErrors);

      // This call has no try/catch, unlike the two SqlParser-based normalizers, so an exception
      // thrown by the stage itself propagates out of Normalize.
      pipe.Do_normalize((SqlQueryStatement)stmt, Metadata);
    }

    protected internal override bool NeedsNormalization(SqlStatement stmt)
    {
      return StatementNormalizerBase.IsNormalizable(stmt);
    }

    internal static string ReplaceChars<T0>(T0 text, char oldChar, char newChar, char key1, char key2) where T0 : class
    {
        return ((string)(object)text).Replace(oldChar, newChar);
    }
  }

  #endregion
}
