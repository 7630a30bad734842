/*
 * Turns a formula column into a sliding or tumbling window function over rows, where each frame
 * covers a fixed number of rows and a new frame starts every step rows. NormalizeFormula checks
 * and rewrites the formula's arguments before the base class is built. OnPreparePredicateFunc then
 * reads the constant length and step arguments. EvaluateWindow advances a chain of WindowFrame
 * objects once per row, and each frame keeps a link to the older frame it still overlaps.
 */
namespace DataAccess {
    internal partial class FormulaWindowFunction : execmodel.WindowingFunc {
        private int frameLength;
        private int parameterCount;
        private int argumentIndex;
        private FormulaWindowFunction.WindowFrame currentFrame;
        /// <summary>
        /// Accepts between 1 and parameterLimit arguments, and the first one must be a column. A
        /// plain column is replaced by a string literal of its name, followed by the remaining
        /// arguments, so later code sees a value instead of a column reference.
        /// </summary>
        private static EvdeFen.Sql.SqlFormulaColumn NormalizeFormula(EvdeFen.Sql.SqlFormulaColumn formula, int parameterLimit) {
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> parameters = formula.GetParameters() as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>;
            if (parameters == null || parameters.Size() > parameterLimit || parameters.Size() < 1) {
                throw new System.Exception(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079493861, 4, 2, 9L), formula.GetColumnName(), 456, 478));
            }
            object first = parameters.Get(0);
            if (!(first is EvdeFen.Sql.SqlColumn)) {
                throw new System.Exception(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079493857, 30, 6, 11L), formula.GetColumnName(), 965, 979));
            }
            string columnName = ((EvdeFen.Sql.SqlColumn)first).GetColumnName();
            // A nested formula column is accepted only when its name matches one fixed name,
            // ignoring case; the formula is then returned unchanged rather than rebuilt.
            if (first is EvdeFen.Sql.SqlFormulaColumn) {
                if (!MelmeTro.core.Utilities.EqualsIgnoreCase__(columnName, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'a', 278984339))) {
                    throw new System.Exception(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079493857, 5, 6, 11L), formula.GetColumnName(), 973, 987));
                }
                return formula;
            }
            // A plain column needs at least a second argument, which becomes the frame length read
            // in OnPreparePredicateFunc.
            if (parameters.Size() < 2) {
                throw new System.Exception(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079493859, 11, 4, 6L), formula.GetColumnName(), 705, 727));
            }
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> converted = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>();
            converted.Add(new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.STRING, columnName));
            // The index < parameterLimit test is already implied by the size check above, so this
            // copies every argument after the first.
            for (int index = 1; index < parameterLimit && index < parameters.Size(); index++) {
                converted.Add(parameters.Get(index));
            }
            return new EvdeFen.Sql.SqlFormulaColumn(formula.GetColumnName(), converted);
        }
        /// <summary>
        /// Allows at most 4 arguments: the column, the length, an optional step and one more.
        /// </summary>
        public FormulaWindowFunction(EvdeFen.Sql.SqlFormulaColumn column, execmodel.IOperator parent) : this(column, parent, 4, ReturnValueCommand.DecodeTableEntry(1079493873, 7, 6, 15L))
        {
        }
        /// <summary>
        /// The window over the formula normalized for at most parameterLimit arguments.
        /// </summary>
        protected FormulaWindowFunction(EvdeFen.Sql.SqlFormulaColumn column, execmodel.IOperator parent, int parameterLimit, string name) : base(NormalizeFormula(column, parameterLimit), name, parent)
        {
        }
        protected override EvdeFen.Sql.ColumnInfo OnPreparePredicateFunc(execmodel.ICompilationResult compilation) {
            EvdeFen.Sql.ColumnInfo result = base.OnPreparePredicateFunc(compilation);
            // Child 1 is the frame length. It must be a non-null constant because every frame is
            // sized before any row is seen.
            execmodel.IOperand lengthArgument = (execmodel.IOperand)Children().Get(1);
            if (!lengthArgument.IsStaticValue() || lengthArgument.GetIsNull()) {
                throw new System.Exception(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(4, 333533540, '\u001F'), TargetName(), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '~', 278984341), 'ɵ', 543));
            }
            frameLength = (int)lengthArgument.GetValue();
            // With no third child the step equals the length, so frames do not overlap. For
            // example, length 5 gives a new frame every 5 rows.
            if (Children().Size() != 2) {
                execmodel.IOperand stepArgument = (execmodel.IOperand)Children().Get(2);
                if (!stepArgument.IsStaticValue() || stepArgument.GetIsNull()) {
                    throw new System.Exception(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(3, 333533539, '\u0017'), TargetName(), MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0007', 278984339), 'ţ', 265));
                }
                windowIndex = (int)stepArgument.GetValue();
            } else {
                windowIndex = frameLength;
            }
            // Requires length > 0 and 1 <= step <= length. For example, length 3 with step 4 is
            // rejected because it would leave rows outside every frame.
            if (frameLength <= 0 || windowIndex > frameLength || windowIndex < 1) {
                throw new System.Exception(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(4, 333533540, '\u0082'), TargetName(), MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'Õ', 278984340), 'ɪ', 512));
            }
            return result;
        }
        protected override execmodel.IValue EvaluateWindow(MelmeTro.core.j2cs.JavaArrayList<execmodel.IValue> values, object row) {
            // The current frame sees the row first; only when it reports that its step is reached
            // does a new frame start, linked back to it.
            if (currentFrame == null || currentFrame.ProcessRow(row)) {
                currentFrame = new FormulaWindowFunction.WindowFrame(null, frameLength, windowIndex, currentFrame);
            }
            return currentFrame as execmodel.IValue;
        }
        protected override execmodel.IValue FinalizeWindow(MelmeTro.core.j2cs.JavaArrayList<execmodel.IValue> values) {
            object b = null;
            return b as execmodel.IValue;
        }
        static FormulaWindowFunction() {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// One frame in a chain of overlapping frames; windowOffset counts the rows it has seen.
        /// </summary>
        public sealed class WindowFrame : WindowPointerValue {
            private FormulaWindowFunction.WindowFrame previousFrame;
            private int frameLength;
            public WindowFrame(object state, int length, int step, FormulaWindowFunction.WindowFrame previous) {
                windowOffset = 0;
                windowState = state;
                frameLength = length;
                windowSize = step;
                // A previous frame that is already expired is not linked, so the chain holds only
                // frames that can still take rows.
                previousFrame = (previous == null || previous.IsExpired()) ? null : previous;
            }
            private bool IsLengthReached(object row) {
                return windowOffset >= frameLength;
            }
            /// <summary>
            /// Returns true at most once per frame, because expiredFlag blocks any later true. Each
            /// frame therefore triggers exactly one successor.
            /// </summary>
            private bool CheckStepReached(object row) {
                if (expiredFlag) {
                    return false;
                }
                bool reached = windowOffset >= windowSize;
                if (reached) {
                    expiredFlag = true;
                }
                return reached;
            }
            /// <summary>
            /// The previous frame began step rows earlier, so it reaches its own length when this
            /// frame's offset equals length minus step. With length 5 and step 2, the link is
            /// dropped at offset 3.
            /// </summary>
            private bool CanReleasePrevious(object row) {
                return windowOffset >= frameLength - windowSize;
            }
            /// <summary>
            /// Counts this frame plus every linked predecessor. For example, this -&gt; previous
            /// -&gt; null gives 2.
            /// </summary>
            public override int GetOverlappedDimension() {
                switch (previousFrame == null) {
                case true:
                    break;
                default:
                    return (previousFrame.GetOverlappedDimension()) + 1;
                }
                return 1;
            }
            /// <summary>
            /// Follows depth links back along the chain: depth 0 is this frame, and a depth past
            /// the end of the chain gives null.
            /// </summary>
            public override execmodel.IWindowPointer GetOverlappedWindow(int depth) {
                switch (depth == 0) {
                case true:
                    break;
                default:
                    switch (previousFrame == null) {
                    case false:
                        return previousFrame.GetOverlappedWindow((depth - 1));
                    default:
                        return null;
                    }
                }
                return this;
            }
            /// <summary>
            /// Forwards the row to the older frame before checking release, so the older frame
            /// counts its last row and expires before the link is cleared.
            /// </summary>
            public bool ProcessRow(object row) {
                windowOffset++;
                if (previousFrame != null) {
                    previousFrame.ProcessRow(row);
                }
                if (IsLengthReached(row)) {
                    this.Expire();
                }
                if (CanReleasePrevious(row)) {
                    previousFrame = null;
                }
                return CheckStepReached(row);
            }
            /// <summary>
            /// Expiry cascades down the whole chain and unlinks it, so no expired frame stays
            /// reachable from this one.
            /// </summary>
            public override void Expire() {
                base.Expire();
                if (previousFrame != null) {
                    previousFrame.Expire();
                }
                previousFrame = null;
            }
            static WindowFrame() {
                QueryNormalizer2.RegisterResourceResolver();
            }
        }
    }
}
