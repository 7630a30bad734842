/*
 * Reads top-level argument rows from Oracle's ALL_ARGUMENTS view and turns them into procedure
 * descriptions with their argument lists. The constructor passes OracleReaderBase a query filtered
 * by owner and ordered by position. ReadArguments groups the rows by owner and object name and
 * builds an ArgumentDetail for each row through CreateArgument. It then adds one ProcedureArgument
 * per group to the caller's map and returns the map's procedures as an array. Type resolution
 * reuses ColumnMetadataReader's static helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace App.Errors {
    internal sealed class ProcedureArgumentReader : OracleReaderBase {
        private static String ArgumentsQuery = "SELECT OWNER,OBJECT_NAME,ARGUMENT_NAME,POSITION,DATA_TYPE,IN_OUT,DATA_PRECISION,DATA_SCALE FROM ALL_ARGUMENTS WHERE DATA_LEVEL=0";
        private static String FunctionType = "Function";
        private static String ProcedureType = "Procedure";

        public ProcedureArgumentReader(String owner, TypeMapper types, ConnectionContext context) : base(BuildQuery(owner), types, context) {
        }

        /// <summary>
        /// Adds AND OWNER = '...' with the owner quote-escaped when wU does not flag it. ORDER BY
        /// POSITION makes each object's arguments arrive in position order, which is the order they
        /// are added to its list.
        /// </summary>
        private static String BuildQuery(String owner) {
            SqlBuilder query = new SqlBuilder(ArgumentsQuery);
            if (!RequestHelpers.wU(owner)) {
                query.rT(RequestHelpers.tA(" AND OWNER = '{0}'", new String[]{ ColumnMetadataReader.EscapeLiteral(owner) }));
            }

            query.rT(" ORDER BY POSITION");
            String result = query.ToString();
            return result;
        }

        public ProcedureArgument[] ReadArguments(String catalog, LookupMap<ProcedureArgument,ArgumentDetail[]> procedures) {
            R();
            LookupMap<String,Object[]> objects = new LookupMap<String,Object[]>();
            while (YO()) {
                String owner = (String) ns(0);
                String objectName = (String) ns(1);
                String argumentName = (String) ns(2);
                Int32 position = (Int32) pl(3, DbType.Int32);
                String typeName = (String) ns(4);
                String inOut = (String) ns(5);
                Object value = pl(6, DbType.Int32);
                Int32 precision = (value == null ? 0 : (Int32) value);
                value = pl(7, DbType.Int32);
                Int32 scale = (value == null ? 0 : (Int32) value);
                // IN gives 1, OUT gives 4, and any other value, such as IN/OUT, gives 2.
                Int32 direction = (RequestHelpers.vF(inOut, "IN") ? 1 : (RequestHelpers.vF(inOut, "OUT") ? 4 : 2));
                // A type name flagged by wU gets -99 instead of a resolved type. As in
                // ReadColumns, scale goes through TypeMapper.k only after the type is resolved.
                Int32 dataType = (RequestHelpers.wU(typeName) ? -99 : ColumnMetadataReader.ResolveDataLength(typeName, scale, precision, e()));
                scale = TypeMapper.k(scale);
                String key = ColumnMetadataReader.QualifyName(owner, objectName);
                // Every row with the same owner and object name adds to one entry of owner, name,
                // kind and argument list. The kind starts as Procedure and becomes Function as
                // soon as any of its rows has an argument name flagged by wU.
                if (!objects.ContainsKey(key)) {
                    objects.j(key, new Object[]{ owner, objectName, ProcedureType, new ResultList<ArgumentDetail>() });
                }

                Object[] entry = objects.y(key);
                if (RequestHelpers.wU(argumentName)) {
                    entry[2] = FunctionType;
                }

                ArgumentDetail argument = CreateArgument(position, catalog, owner, objectName, argumentName, dataType, direction, scale, precision);
                ((ResultList<ArgumentDetail>) entry[3]).Add(argument);
            }

            // One ProcedureArgument per grouped object goes into the caller's map, with its
            // arguments as an array in the order they were read.
            foreach (Object[] entry in objects.Values) {
                ProcedureArgument procedure = new ProcedureArgument(catalog, (String) entry[0], (String) entry[1], (String) entry[2], (String) null, (System.Collections.Generic.IList<String>) null);
                ResultList<ArgumentDetail> arguments = (ResultList<ArgumentDetail>) entry[3];
                procedures.j(procedure, arguments.f());
            }

            ResultList<ProcedureArgument> list = new ResultList<ProcedureArgument>();
            foreach (ProcedureArgument procedure in procedures.i()) {
                list.Add(procedure);
            }

            ProcedureArgument[] result = list.f();
            return result;
        }

        private ArgumentDetail CreateArgument(Int32 position, String catalog, String schema, String procedure, String name, Int32 dataType, Int32 direction,
            Int32 scale, Int32 precision) {
            // fullName looks like [C].[HR].[GET_EMP].[@P_ID]. sqlType is derived first because the
            // precision fallback needs it. A scale or precision of 0 is replaced by the
            // DataTypeMapper value for the type.
            String fullName = RequestHelpers.tA("[{0}].[{1}].[{2}].[@{3}]", new String[]{ catalog, schema, procedure, name });
            Int32 sqlType = DataTypeMapper.o(dataType);
            if (scale == 0) {
                scale = DataTypeMapper.t(dataType);
            }

            if (precision == 0) {
                precision = DataTypeMapper.b(DataTypeMapper.f(dataType, sqlType), sqlType);
            }

            String typeName = DataTypeMapper.c(dataType);
            ArgumentDetail argument = new ArgumentDetail(position, fullName, catalog, schema, procedure, name, direction, dataType, sqlType, precision, scale, true, false, typeName, "", null);
            return argument;
        }
    }
}
