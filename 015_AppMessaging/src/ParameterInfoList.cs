/*
 * Holds stored-procedure parameter metadata (SpParameterInfo) keyed by parameter name. Its
 * accessors read one property by position or by key. The class hides GetItem with a version that
 * returns the id string, so the positional accessors call base.GetItem to reach the
 * SpParameterInfo itself. FindParameterIndexByPair offers a case-insensitive search that returns
 * -1 instead of throwing. The overridden Throw methods build the error messages, naming the
 * procedure of the first entry when the list is not empty.
 */
namespace App.Messaging {
    using EvdeFen.Sql;

    internal class ParameterInfoList : ItemCollectionBase<SpParameterInfo> {
        public ParameterInfoList() : base(new SpParameterInfo[0]) {
        }

        public ParameterInfoList(SpParameterInfo[] parameters) : base(parameters) {
        }

        public SpParameterInfo GetParameterAt(int index) {
            return base.GetItem(index);
        }

        public SpParameterInfo FindParameter(string name) {
            return GetByKey(name);
        }

        /// <summary>
        /// Through a ParameterInfoList reference, GetItem returns the parameter's id, not the
        /// SpParameterInfo; GetParameterAt returns the object.
        /// </summary>
        public new string GetItem(int index) {
            return base.GetItem(index).GetId();
        }

        public string GetIdByName(string name) {
            return GetByKey(name).GetId();
        }

        public string GetParamCatalogAt(int index) {
            return base.GetItem(index).GetCatalogName();
        }

        public string GetParamCatalogByName(string name) {
            return GetByKey(name).GetCatalogName();
        }

        public string GetParamSchemaAt(int index) {
            return base.GetItem(index).GetSchemaName();
        }

        public string GetParamSchemaByName(string name) {
            return GetByKey(name).GetSchemaName();
        }

        public string GetParamProcedureAt(int index) {
            return base.GetItem(index).GetProcedureName();
        }

        public string GetParamProcedureByName(string name) {
            return GetByKey(name).GetProcedureName();
        }

        public string GetParameterNameAt(int index) {
            return base.GetItem(index).GetParameterName();
        }

        /// <summary>
        /// IndexOf returns the parameter name of the entry found by key, not a position.
        /// </summary>
        public string IndexOf(string name) {
            return GetByKey(name).GetParameterName();
        }

        public int GetDataTypeAt(int index) {
            return base.GetItem(index).GetDataType();
        }

        public int GetDataTypeByName(string name) {
            return GetByKey(name).GetDataType();
        }

        public string GetDataTypeNameAt(int index) {
            return base.GetItem(index).GetDataTypeName();
        }

        public string GetDataTypeNameByName(string name) {
            return GetByKey(name).GetDataTypeName();
        }

        public int GetColumnSizeAt(int index) {
            return base.GetItem(index).GetColumnSize();
        }

        public int GetColumnSizeByName(string name) {
            return GetByKey(name).GetColumnSize();
        }

        public string GetParamDescriptionAt(int index) {
            return base.GetItem(index).GetDescription();
        }

        public string GetParamDescriptionByName(string name) {
            return GetByKey(name).GetDescription();
        }

        public bool IsNullableAt(int index) {
            return base.GetItem(index).GetIsNullable();
        }

        public bool IsNullableByName(string name) {
            return GetByKey(name).GetIsNullable();
        }

        public int GetParamTypeAt(int index) {
            return base.GetItem(index).GetParamType();
        }

        public int GetParamTypeByName(string name) {
            return GetByKey(name).GetParamType();
        }

        public int GetOrdinalAt(int index) {
            return base.GetItem(index).GetOrdinal();
        }

        public int GetOrdinalByName(string name) {
            return GetByKey(name).GetOrdinal();
        }

        public int GetScaleAt(int index) {
            return base.GetItem(index).GetScale();
        }

        public int GetScaleByName(string name) {
            return GetByKey(name).GetScale();
        }

        public override string GetExtraInfo3(int index, string name) {
            return base.GetItem(index).GetExtraInfo(name);
        }

        public override string GetExtraInfo2(string key, string name) {
            return GetByKey(key).GetExtraInfo(name);
        }

        /// <summary>
        /// The name argument is not used, and every extra-info name of the entry is returned.
        /// </summary>
        public override string[] GetExtraInfoList(int index, string name) {
            return base.GetItem(index).ListExtraInfoNames();
        }

        public override string[] GetExtraInfoList(string key) {
            return GetByKey(key).ListExtraInfoNames();
        }

        public override int CompareItems(SpParameterInfo first, SpParameterInfo second) {
            if (first != null && second != null) {
                // Orders by parameter name with string.CompareTo, and a null on either side
                // compares equal.
                return first.GetParameterName().CompareTo(second.GetParameterName());
            }
            return 0;
        }

        /// <summary>
        /// Field names are matched ignoring case. Example: "ColumnName" gives the parameter name,
        /// and any unknown name gives the procedure name, the same as "ProcedureName".
        /// </summary>
        protected internal override string GetValueByName(SpParameterInfo parameter, string name) {
            if (StringUtil.EqualsIgnoreCase("CatalogName", name)) {
                return parameter.GetCatalogName();
            }
            if (StringUtil.EqualsIgnoreCase("SchemaName", name)) {
                return parameter.GetSchemaName();
            }
            if (StringUtil.EqualsIgnoreCase("ProcedureName", name)) {
                return parameter.GetProcedureName();
            }
            if (StringUtil.EqualsIgnoreCase("ColumnName", name)) {
                return parameter.GetParameterName();
            }
            return parameter.GetProcedureName();
        }

        public int FindParameterIndex(string name) {
            // A null procedure name lets a parameter of any procedure match.
            return FindParameterIndexByPair((string)null, name);
        }

        public int FindParameterIndexByPair(string procedureName, string parameterName) {
            try {
                for (int index = 0; index < Count(); index++) {
                    SpParameterInfo parameter = base.GetItem(index);
                    if (StringUtil.IsNullOrEmpty(procedureName) || StringHelper.EqualsIgnoreCase(procedureName, parameter.GetProcedureName())) {
                        if (parameterName != null && StringHelper.EqualsIgnoreCase(parameterName, parameter.GetParameterName())) {
                            return index;
                        }
                    }
                }
            } catch (System.Exception) {
            }
            return -1;
        }

        public SpParameterInfo[] GetAllParameters() {
            return Items.ToArray();
        }

        protected internal override string GetKey(SpParameterInfo parameter) {
            // The key is the parameter name alone, without the procedure.
            return parameter.GetParameterName();
        }

        protected internal override void ThrowIndexOutOfRange(int index) {
            // Entry 0 exists when Count() > 0, so its procedure name can go into the message.
            if (Count() > 0) {
                throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid parameter index [{0}] for procedure '{1}'.", new object[] { index, GetParamProcedureAt(0) }));
            }
            throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid parameter index [{0}].", new object[] { index }));
        }

        protected internal override void ThrowKeyNotFound(string name) {
            if (Count() > 0) {
                throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid parameter name '{0}' for procedure '{1}'", new object[] { name, GetParamProcedureAt(0) }));
            }
            throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid parameter name '{0}'.", new object[] { name }));
        }
    }
}
