/*
 * Holds, read-only, what is needed to start a script call: parsed query, parameters, behavior
 * flags, target, an HTTP-method code, result mode and options. RequestContext2.CreateRequest reads
 * these to fill the call context and turns the method code into an @x-http-method option.
 */
using System;
using App.Messaging;
using EvdeFen.Sql;

namespace App.Messaging {
	internal class QueryRequest  {
		/// <summary>
		/// Method code -1 matches no case in CreateRequest, so no method option is added.
		/// </summary>
		public static QueryRequest Create (String target, PropertyMap options) {
			return new QueryRequest(null, null, 0, target, -1, RecordState.Added, options);
		}
		private readonly SQLQuery query;
		private readonly QueryParameterCollection parameters;
		private readonly int behavior;
		private readonly Object target;
		private readonly int httpMethod;
		private readonly RecordState resultMode;
		private readonly PropertyMap options;
		public QueryRequest (SQLQuery query, QueryParameterCollection parameters, int behavior, Object target, int httpMethod, RecordState resultMode, PropertyMap options) : base(){
			this.query = query;
			this.parameters = parameters;
			this.behavior = behavior;
			this.target = target;
			this.httpMethod = httpMethod;
			this.resultMode = resultMode;
			this.options = options;
		}
		public SQLQuery GetQuery () {
			return this.query;
		}
		public QueryParameterCollection GetParameters () {
			return this.parameters;
		}
		public int GetBehavior () {
			return this.behavior;
		}
		public Object GetTarget () {
			return this.target;
		}
		public int GetHttpMethod () {
			return this.httpMethod;
		}
		public RecordState GetResultMode () {
			return this.resultMode;
		}
		public PropertyMap GetOptions () {
			return this.options;
		}
	}
}
