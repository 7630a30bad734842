using System;
using System.Data;
using sm190K;

using System.IO;
using System.Text;


namespace sm190K
{
    /// <summary>
    /// The abstract base strategy for writing data.
    /// </summary>
    internal abstract class XpC: XNK, fe, Ku, XNq
    {
        /// <summary>
        /// The connection object.
        /// </summary>
        protected Tr k;

        /// <summary>
        /// The name of the table identified in the query.
        /// </summary>
        protected string coe;

        /// <summary>
        /// The individual row(s) to be inserted.
        /// </summary>
        protected frB<fNv> y = new frB<fNv>();

        /// <summary>
        /// The columns identified in the insert statement.
        /// </summary>
        protected EvdeFen.Sql.ColumnInfo[] U = null;

        /// <summary>
        /// Updates HTTP request connection properties that are specifically required for the
        /// stored procedures in this cmdlet.
        /// </summary>
        public abstract void TK();

        /// <summary>
        /// Performs the insert stored procedure.
        /// </summary>
        /// <param name="cmdlet">The cmdlet that this stored procedure implementation belongs to.</param>
        public virtual void b(fqf cmdlet)
        {

            // Update the HTTP connection properties that are specific to this stored procedure.
            this.TT(cmdlet);

            // Perform the insert.
            this.TV();
        }

        /// <summary>
        /// Updates HTTP request connection properties that are used consistently for all insert operations.
        /// </summary>
        /// <param name="cmdlet">The cmdlet that this stored procedure implementation belongs to.</param>
        public virtual void TT(fqf cmdlet)
        {
            // Update properties using the base implementation.
            this.To(cmdlet);

            // Update basic properties defined here.
            ((XNA)this).C = "/";
            ((XNA)this).v = "post";
        }

        /// <summary>
        /// Generic implementation that performs the insert statement.
        /// </summary>
        public virtual void TV()
        {
            // A null statement means the query is not an INSERT ... SELECT, so the request is
            // built by TK from the connection information instead of from a table definition.
            EvdeFen.Sql.SqlStatement statement = this.q(this.B);
            if (statement != null)
            {

                // Use the table identified in the query.
                this.coe = statement.GetTableName();

                // Fetch information about the table that will be written.
                this.k = this.F.r();
                fNv[] columns;
                try
                {
                    // An empty table name yields null columns so TF runs without a schema lookup;
                    // any lookup failure is rethrown as vJ so the caller sees one error type.
                    columns = vO.FU(this.coe) ? null : this.k.hU(this.coe);
                }
                catch (System.Exception ex)
                {
                    throw new vJ(fWq.a(ex));
                }
                // Pull data from the query and populate the specified columns.
                this.TF(columns);
            }
            else
            {
                // With no table, k stays null, which later routes each response element to TU
                // instead of Tl.
                this.TK();
            }

            //Sends request to the server if the request properties are configured
            if (this.T != null)
            {
                // These three properties must be set after TK or TF, because those are what choose
                // the URL, repeat element and request verb.
                this.S.Vx("url", this.I);
                this.S.Vx("repeatElementXPath", ((XNA)this).C);
                this.S.Vx("requesttype", ((XNA)this).v);
                this.K.cD(this.T, this.S, this);
            }

            // With a table definition the results are matched to the collected rows y; otherwise
            // only rows buffered in cnu by TU are written out.
            if (this.k != null)
            {
                // U, y and coe must already be filled by TF for the output to line up with the
                // inserted rows.
                TO.F(this.U, this.k, this.y, this.K, this.coe);
            }
            else if (cnu.t() > 0)
            {
                // Output the rows collected from the response.
                XrB.G(this.K, cnu.t());
                // The row count is sent before the rows themselves.
                XrB.N(this.K, cnu);
            }
        }

        public virtual EvdeFen.Sql.SqlStatement q(EvdeFen.Sql.SqlParser parser)
        {
            EvdeFen.Sql.SqlStatement statement = parser.GetStatement();
            // Returns the SELECT part of an INSERT, or null for every other statement kind.
            return (statement is EvdeFen.Sql.SqlInsertStatement) ? parser.GetInsert().GetSelect() : null;
        }

        /// <summary>
        /// Handles entering the insert values into the internal collection.
        /// </summary>
        /// <param name="columns">All of the columns specified in the insert statement.</param>
        public virtual void TF(fNv[] columns)
        {
            // Subclasses that write with a table definition must override this; the base only
            // throws.
            throw new IX("Generic Insert", "You must override this method.");
        }

        /// <summary>
        /// Handles building the request to send to the server.
        /// </summary>
        /// <param name="row">The list of columns and values to send with the request.</param>
        public virtual void Tl(fNv row)
        {
            throw new IX("Generic Insert", "You must override this method.");
        }

        /// <summary>
        /// Handles processing of the server response after a row has been inserted.
        /// </summary>
        /// <param name="node">The element from the server response corresponding to the inserted row.</param>
        public virtual void xP(fNv node)
        {
            if (this.k != null)
            {
                // The branch follows whether TV found a table: Tl builds the row from the
                // definition, TU handles a bare procedure call.
                this.Tl(node);
            }
            else
            {
                this.TU(node);
            }
        }

        /// <summary>
        /// Handles processing of the server response when there is no table definition. Generally used 
        /// when a stored procedure is exectued.
        /// </summary>
        /// <param name="node">The element from the server response corresponding to the inserted row.</param>
        public virtual void TU(fNv node)
        {
            // Outputs the current row straight away; XpY overrides this to buffer the node
            // instead.
            this.K.JK();
        }

        public string D() { return null; }
    }

    /// <summary>
    /// A concrete implementation for calling the generic ExecuteQuery stored procedure to insert rows into a REST service.
    /// </summary>
    internal class XpY : XpC
    {

        /// <summary>
        /// Updates HTTP request connection properties that are specifically required for the
        /// stored procedures in this cmdlet.
        /// </summary>
        public override void TK()
        {

            // Update the basic properties of the request.
            ((XNA)this).C = "/result_data/";

            // Get the URL from the connection information.
            cns.y();
            // cns.y() must run first so that the URL and parameters read next come from the
            // current table information.
            I = cns.j();

            // Get the HTTP request parameters from the table information.
            this.y(cns.q());
        }

        /// <summary>
        /// Handles building the response set to return.
        /// </summary>
        /// <param name="node">The element from the server response corresponding to the inserted row.</param>
        public override void TU(fNv node)
        {
            // Buffered nodes are written by TV after the request, together with their count.
            cnu.Add(node);
        }
    }




    /// <summary>
    /// Confirms a member login and reports the outcome as a Success column instead of raising
    /// request errors.
    /// </summary>
    internal class XpB: fe, Ku
    {
        fNv parameters = null;
        fqf command = null;

        public string D() { return null; }

        public void b(fqf cmdlet)
        {
            command = cmdlet;


            parameters = cmdlet.JV();

            // Handles updating internal stored procedure data with connection properties
            vO.gc(cmdlet.Jc(), this.parameters, false);
            // Initialize connection data if it has not been initialized since the last metadata discovery.
            Xpv.a();

            // Need URL with the identified endpoint to use in the web request.
            string URL = "https://www.makeshop.jp/api/" + Xpv.R.q("memberauthenticationconfirm");
            // The access code is required; a missing one fails with code 500 before any request is
            // sent.
            string memberaccesscode = parameters.Je("memberauthenticationcode");
            if (vO.FU(memberaccesscode))
            {
                throw XrJ.a("500", "{0} connection property is required.", new string[] { vO.Fv("memberauthenticationcode") });
            }

            // Populate the request parameters with cmdlet input parameters here.
            fYB<string, Xpu> kvp = new fYB<string, Xpu>();
            // Keys are the web API's form field names; each Xpu also carries the input parameter
            // name it came from.
            kvp.X("shop_id", new Xpu("shopid", parameters.Je("shopid"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            kvp.X("token", new Xpu("token", memberaccesscode, EvdeFen.Sql.ComparisonType.EQUAL, null));
            kvp.X("member_id", new Xpu("MemberId", parameters.Je("MemberId"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            kvp.X("password", new Xpu("MemberPassword", parameters.Je("MemberPassword"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            // All four fields are encoded into one POST body, so a missing member id or password
            // still sends an empty field.
            string POST_DATA = XNK.q(kvp);

            // Use the XNL class to send the request.
            XNL client = new XNL();

            // Populate request properties for the client.
            parameters.Vx("callingoperation", "memberauthenticationconfirm");
            // Request properties are placed on the same parameter set that cmdlet.cD receives.
            parameters.Vx("requesttype", "post");
            parameters.Vx("postData", POST_DATA);
            parameters.Vx("url", URL);


            // IX errors are swallowed so that xP's status check decides the output instead of an
            // exception.
            try
            {
                cmdlet.cD(client, parameters, this);
            }
            catch (IX)
            {
                // Errors raised by the request are ignored.
            }
        }

        // Can evaluate the server response here if needed and determine what to output in the response table.
        public void xP(fNv row)
        {
            // Only a status code of exactly "200" counts as success; any other value, including
            // none, gives False.
            if (vO.qv(command.Jh().Je("statuscode"), "200"))
            {
                command.xs("Success", "True");
            }
            else
            {
                command.xs("Success", "False");
            }
            // One output row is written for each response element.
            command.JK();
        }
    }

    // Changes the status of an order and reports whether the call succeeded.
    internal class Xpe : fe, Ku
    {
        fNv parameters = null;
        fqf command = null;

        public string D() { return null; }

        public void b(fqf cmdlet)
        {
            command = cmdlet;


            parameters = cmdlet.JV();

            // Handles updating internal stored procedure data with connection properties
            vO.gc(cmdlet.Jc(), this.parameters, false);
            // Initialize connection data if it has not been initialized since the last metadata discovery.
            Xpv.a();

            // Need URL with the identified endpoint to use in the web request.
            string URL = "https://www.makeshop.jp/api/" + Xpv.R.q("orderstatuschange");
            // The orders access code is required and is checked before the body is built.
            string ordersaccesscode = parameters.Je("ordersaccesscode");
            if (vO.FU(ordersaccesscode))
            {
                throw XrJ.a("500", "{0} connection property is required.", new string[] { vO.Fv("ordersaccesscode") });
            }

            // Populate the request parameters with cmdlet input parameters here.
            fYB<string, Xpu> kvp = new fYB<string, Xpu>();
            kvp.X("shopid", new Xpu("shopid", parameters.Je("shopid"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            kvp.X("token", new Xpu("token", ordersaccesscode, EvdeFen.Sql.ComparisonType.EQUAL, null));
            kvp.X("cmd", new Xpu("cmd", parameters.Je("cmd"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            // The status field is always sent as "0"; no input parameter changes it.
            kvp.X("status", new Xpu("OrderStatus", "0", EvdeFen.Sql.ComparisonType.EQUAL, null));
            kvp.X("ordernum", new Xpu("OrderNumber", parameters.Je("OrderNumber"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            // CancelReason and DeliveryId are optional and are left out of the body entirely when
            // empty.
            if (!vO.FU(parameters.Je("CancelReason")))
            {
                kvp.X("result", new Xpu("CancelReason", parameters.Je("CancelReason"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            }
            if (!vO.FU(parameters.Je("DeliveryId")))
            {
                kvp.X("deliveryid", new Xpu("DeliveryId", parameters.Je("DeliveryId"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            }
            string POST_DATA = XNK.q(kvp);

            // Use the XNL class to send the request.
            XNL client = new XNL();

            // Populate request properties for the client.
            parameters.Vx("requesttype", "post");
            parameters.Vx("postData", POST_DATA);
            parameters.Vx("url", URL);


            // Request errors are ignored so that xP reports the result through the Success column.
            try
            {
                cmdlet.cD(client, parameters, this);
            }
            catch (IX)
            {
                // Errors raised by the request are ignored.
            }
        }

        // Can evaluate the server response here if needed and determine what to output in the response table.
        public void xP(fNv row)
        {
            // This call reads "response_code", unlike the member confirmation, which reads
            // "statuscode".
            if (vO.qv(command.Jh().Je("response_code"), "200"))
            {
                command.xs("Success", "True");
            }
            else
            {
                command.xs("Success", "False");
            }
            command.JK();
        }
    }

    // Uploads a product file (CSV, ZIP or RAR) to the shop.
    internal class XpT : fe
    {

        public string D() { return null; }

        fqf command = null;
        fNv parameters = null;

        public void b(fqf cmdlet)
        {
            command = cmdlet;
            parameters = cmdlet.JV();

            // Handles updating internal stored procedure data with connection properties
            vO.gc(cmdlet.Jc(), this.parameters, false);
            // Initialize connection data if it has not been initialized since the last metadata discovery.
            Xpv.a();

            // Need URL with the identified endpoint to use in the web request.
            string url = "https://www.makeshop.jp/api/" + Xpv.R.q("productuploadoperations");
            // Get other parameters of the subcommand
            string password = parameters.Je("password");
            if (vO.FU(password))
            {
                throw XrJ.a("500", "{0} connection property is required.", new string[] { vO.Fv("password") });
            }
            // Only the first 12 characters of the password are sent, so "abcdefghijklmno" is sent
            // as "abcdefghijkl".
            if (password.Length > 12)
            {
                password = fuJ.B(password, 0, 12);
            }
            string destinationValue = parameters.Je("destinationValue");

            // Populates the headers to be used for all requests in this stored procedure.
            parameters.Vx("contenttype", "application/x-www-form-urlencoded");
            parameters.Vx("url", url);
            parameters.Vx("accepttype", "text/plain");

            // Use the fS class as a transport to encapsulate network connection state.
            fS transport = new fS(parameters);
            // Use the fO class to send messages that initiate a request-response exchange with the remote host.
            fO message = new fO(transport);
            // Use the XNL class to send the request.
            XNL client = new XNL(command, new XrY(cmdlet));
            client.Y = message;
            client.A = transport;

            // Assemble data for authentication.
            message.t("id=" + parameters.Je("shopid") + "&pw=" + password);

            // Send authentication request.
            string response = client.p("post");
            // The authentication response must begin with the upload URL.
            if (vO.d(response, "http", true) == false)
            {
                // A reply that does not start with "http" is a failed login, and the reply text is
                // put into the error message.
                throw XNW.X("", "Could not authenticate: " + response);
            }
            else
            {
                // The reply is split on "\r\n", with "\n" as a second try; line 0 is the upload
                // URL and line 1 the upload key.
                string[] lines = vO.qp(response, "\r\n");
                if (lines.Length == 1)
                {
                    lines = vO.qp(response, "\n");
                }
                url = lines[0];
                // A reply with only one line makes this index out of range.
                string uploadKey = lines[1];

                // Buffer for the request body.
                fuv body = new fuv();

                //// Start of building a message body 
                // Setting a multipart boundary
                string boundary = "----" + vO.N();
                // Setting a message Content-Type
                string contentType = "multipart/form-data; boundary=" + boundary;

                // Setting a file
                string filePath = parameters.Je("FilePath");
                frC file = new frC(filePath);
                string fileName = file.E();
                byte[] fileBytes;
                // The buffer is sized to the file length up front and filled by the reader below.
                fileBytes = new byte[file.B()];
                string mimetype;
                // The file type comes from the file name ending alone; anything other than csv,
                // zip or rar is rejected before the file is read.
                if (vO.y(fileName, "csv", true))
                {
                    mimetype = "text/csv";
                }
                else if (vO.y(fileName, "zip", true))
                {
                    mimetype = "application/zip";
                }
                else if (vO.y(fileName, "rar", true))
                {
                    mimetype = "application/x-rar";
                }
                else
                {
                    throw XNW.X("500", "Unsupported file type.");
                }
                try
                {
                    // A missing file gets its own message; other read failures get a general one.
                    fuY reader = new fuY(file);
                    reader.Jc(fileBytes);
                }
                catch (System.IO.FileNotFoundException)
                {
                    throw XNW.X("500", "The specified file was not found.");
                }
                catch (System.IO.IOException)
                {
                    throw XNW.X("500", "Could not read the specified file.");
                }

                // Configures the header for the form data element for Src
                fuI header = new fuI();
                // Setting the Src
                header.no("\r\n--" + boundary + "\r\n");
                header.no("Content-Disposition: form-data; ");
                header.no("name=\"src\"\r\n\r\n");
                // The src field is always sent as "1".
                header.no("1");

                // Configures the header for the form data element for key
                header.no("\r\n--" + boundary + "\r\n");
                header.no("Content-Disposition: form-data; ");
                header.no("name=\"key\"\r\n\r\n");
                header.no(uploadKey);

                // Configures the header for the form data element for dest
                header.no("\r\n--" + boundary + "\r\n");
                header.no("Content-Disposition: form-data; ");
                header.no("name=\"dest\"\r\n\r\n");
                header.no(destinationValue);

                // Configures the header for the form data element for upload_file
                header.no("\r\n--" + boundary + "\r\n");
                header.no("Content-Disposition: form-data; ");
                header.no("name=\"upload_file\"; filename=\"" + fileName + "\"\r\n");
                // The file part's headers end here; the raw file bytes follow them directly in the
                // body.
                header.no("Content-Type: " + mimetype + "\r\n\r\n");

                string headerText = header.ToString();
                // The closing delimiter is the boundary with "--" appended, which ends the
                // multipart body.
                string footerText = "\r\n--" + boundary + "--\r\n\r\n";

                //Encoding multiple forms as UTF-8 into a byte array.
                byte[] headerBytes = Encoding.UTF8.GetBytes(headerText);
                byte[] footerBytes = Encoding.UTF8.GetBytes(footerText);

                // Assemble the request body.
                body.IR(headerBytes, 0, headerBytes.Length);
                // The order header, file, footer must match the part layout written above.
                body.IR(fileBytes, 0, fileBytes.Length);
                body.IR(footerBytes, 0, footerBytes.Length);
                byte[] requestBody = body.d();
                //// End of data generation

                // Set to the header to send the request.
                transport.NN(contentType);
                // Set to disable the keep-alive function.
                transport.MR(0);
                // The upload goes to the URL returned by the login, not to the API endpoint.
                transport.MC(url);

                // Request generation is made.
                message.y(requestBody);

                //// Request from here
                response = client.W("post", "EUC-JP");

                // Return the upload response.
                cmdlet.xs("Response", response);

                // One row is written, holding the raw upload response.
                cmdlet.JK();
            }
        }
    }

    /// <summary>
    /// A helper class that constructs a request to selected endpoint.
    /// </summary>
    internal abstract class XpA : XNK, fe, Ku, XpO
    {

        /// <summary>
        /// Holding the value of 'last Paging key' string when this cmdlet is set to be a base cmdlet, to pass over the value to child cmdlet statements.
        /// </summary>
        protected string S;


        /// <summary>
        /// internalname to be passed from parent statements to child statements, where element level query processing is required.
        /// </summary>
        protected frN v = new frN();
        /// <summary>
        /// Count of rows handled in the current page; FormatRow treats row 1 as the first row.
        /// </summary>
        protected int M = 0;
        /// <summary>
        /// Table definition taken from the first response row when the query supplies none; reset
        /// to null for each new page.
        /// </summary>
        protected frN Y = null;

        /// <summary>
        /// Adds connection properties that are specifically required for this child statement, 
        /// which is also the lowest depth of this child statement if multiple statement is used.
        /// </summary>
        public abstract void Tl();

        /// <summary>
        /// Performs the stored procedure.
        /// </summary>
        public virtual void b(fqf cmdlet)
        {
            // Update the HTTP connection properties that are specific to this stored procedure.
            this.TA(cmdlet);

            // Observe items and iterate.
            this.TF();
        }

        /// <summary>
        /// Adds connection properties that are consistent to all derived stored procedures,
        /// to the cmdlet passed into the method.
        /// </summary>
        /// <param name="cmdlet">The Cmdlet implementing this stored procedure.</param>
        public virtual void TA(fqf cmdlet)
        {
            // Update properties using the base implementation.
            this.To(cmdlet);

            // Update basic properties defined here.
            ((XNA)this).C = "/";
            ((XNA)this).v = "get";
        }

        /// <summary>
        /// Executes the statement(s) implemented in this class
        /// </summary>
        public virtual void TF()
        {
            // B must fill the request properties before the call starts.
            this.B();

            // Start the call with the XNL client.
            this.K.cD(this.T, base.S, this);
        }

        /// <summary>
        /// Populates the request properties of the statement.
        /// </summary>
        protected virtual void B()
        {
            cns.y();
            // The paging key is captured before Tl, which may rewrite request properties from it.
            this.S = base.S.Je("rows@next");

            Tl();

            // Add aggregate and delimited column names.
            for (int i = 0; i < cnp.X(); i++)
            {
                EvdeFen.Sql.ColumnInfo column = cnp.u(i);

                // Aggregate and delimited columns are passed as repeated name/path pairs, each
                // ending in "#".
                if (!vO.FU(column.GetExtraInfo("other:aggregate")))
                {
                    // The aggregate path is relative to the repeat element, so C must be set by Tl
                    // before this loop.
                    string aggPath = ((XNA)this).C + column.GetExtraInfo("other:aggregate");
                    base.S.Vx("aggregatename#", column.GetColumnName());
                    base.S.Vx("aggregatepath#", aggPath);
                }

                string delimitedXPath = column.GetExtraInfo("other:delimitedxpath");
                if (!vO.FU(delimitedXPath))
                {
                    base.S.Vx("delimitedname#", column.GetColumnName());
                    base.S.Vx("delimitedpath#", delimitedXPath);
                }
            }

            // Populate the request parameters with cmdlet input parameters here.
            frO entries = cns.q().r();
            while (entries.nD())
            {
                Xpu col = cns.q().q((string)entries.Jz());

                // Only inputs whose column is marked other:mirror are copied into the request,
                // using the lower-cased column name.
                if (col.X() != null && vO.qy(col.X().GetExtraInfo("other:mirror"), false))
                {
                    base.S.Vx(col.X().GetColumnName().ToLower(), col.W());
                }
            }


            // These are written last so that any values set by Tl win.
            base.S.Vx("url", I);
            base.S.Vx("repeatelementxpath", ((XNA)this).C);
            base.S.Vx("requesttype", ((XNA)this).v);
        }

        public virtual void j()
        {
        }

        /// <summary>
        /// Perform any required/defined operations prior to the call comopletion of each xp row iteration.
        /// To be overidden.
        /// </summary>
        /// <param name="row">The returned fNv.</param>
        public virtual void Tg(fNv row)
        {

        }

        /// <summary>
        /// Perform any required/defined opoerations when a response is received from the server.
        /// </summary>
        /// <param name="row">The returned fNv.</param>
        public virtual void TR(fNv row)
        {
        }

        /// <summary>
        /// Evaluate whether the call is a success.
        /// Unless this method is overriden in the subclass, we assume the server responds with HTTP status code 2xx.
        /// </summary>
        /// <param name="row">The returned fNv.</param>
        public virtual void Tz(fNv row)
        {
            this.K.JK();
        }

        /// <summary>
        /// Takes individual element in the soting message, corresponding to a table's element.
        /// </summary>
        /// <param name="row">The row for the target element.</param>
        public virtual void xP(fNv row)
        {
            // M counts rows from 1, so the first row sees M == 1 in the handlers below.
            this.M++;

            // Check whether the table definitions are identified in the query.
            if (this.Y == null)
            {
                // If it's not identified in the query, get the table definition from the first row. Setting proper column names and data type.
                this.Y = (frN)row.Jo();

                // The column definitions are applied only once per page, from the first row
                // received.
                TO.v(this.Y, this.cnp, "other:internalname");
                TO.L(this.Y, this.cnp, base.S, this.v, "other:mirror");
            }

            // Each row is mapped onto the table definition found from the first row.
            TO.f(this.Y, (frY)row.JT(), this.v);

            // Post-process the row.
            TR(row);

            // Perform required pre-processing subroutine. Modify the row here if necessary.
            this.Tg(row);

            // Check the status of the response.
            this.Tz(row);
        }

        public string D() { return null; }
    }

    /// <summary>
    /// A concrete implementation for calling the generic ExecuteQuery stored procedure for select statements.
    /// </summary>
    internal class XpK: XpA
    {
        public override void TA(fqf cmdlet)
        {
            base.TA(cmdlet);
            // Property values that are effectively required for each operation of this stored procedure.
            decodeValues = vO.qy(((XNA)this).S.Je("decodevalues"), true);
            isSubtable = vO.qy(((XNA)this).S.Je("isSubtable"), false);
        }

        public override void TF()
        {
            base.TF();
            // Fetch further child pages while the service reports them.
            if (isSubtable)
            {
                // Each child page may raise hasMoreChildRows again from xP, so the loop runs until
                // a page has no paging row.
                while (hasMoreChildRows)
                {
                    // Clear child rows.
                    this.hasMoreChildRows = false;

                    // Go to child page.
                    this.pageNumber++;
                    // The page number is sent as display_page in the re-encoded POST body for the
                    // next call.
                    this.K.X("display_page", new Xpu("", this.pageNumber.ToString(), EvdeFen.Sql.ComparisonType.EQUAL, null));
                    ((XNA)this).S.Vx("postdata", XNK.q(this.K));

                    // Clear table definition
                    Y = null; M = 0;
                    
                    // Call another iteration of the same statement
                    base.K.cD(this.T, ((XNA)this).S, this);
                }
            }

        }

        private fCL<string> dateTimeColumns = new fCL<string>();
        private fCL<string> aggregateColumns = new fCL<string>();
        private fYB<string, string> indexedColumns = new fYB<string, string>();
        private bool decodeValues = true;
        private int pageNumber = 1;

        private bool hasMoreChildRows = false;
        private string keyColumn;
        private bool isSubtable;
        internal fYB<string, Xpu> K = new fYB<string, Xpu>();

        /// <summary>
        /// Sets the requested page and the request parameters.
        /// </summary>
        public override void Tl()
        {
            // Get the next page value, if any.
            if (!vO.FU(((XNA)this).S.Je("rows@next")))
            {
                // A rows@next key that cannot be read as a number falls back to page 1.
                pageNumber = vO.Z(((XNA)this).S.Je("rows@next"), 1);
                ((XNA)this).S.Vx("display_page", pageNumber.ToString());
            }

            // Get URL and table definition from XrI. Configure base parameters for each row retrieved.
            ((XNA)this).C = ((XNA)this).S.Je("repeatelementxpath");

            // Get URL from XrI.
            cns.y();
            I = cns.j();
            // K is replaced with the current table information's parameters before they are
            // applied to the request.
            this.K = cns.q();

            // Populate the request parameters.
            y(this.K);
        }

        /// <summary>
        /// Flags child paging rows; passes all other rows to the base handler.
        /// </summary>
        /// <param name="row">The returned fNv.</param>
        public override void xP(fNv row)
        {
            string page = row.Je("childpagingrow");
            // A childpagingrow above 0 only marks that more child pages exist; that row is never
            // output.
            if (isSubtable && !vO.FU(page) && vO.Z(page, 0) > 0)
            {
                hasMoreChildRows = true;
            }
            else
            {
                base.xP(row);
            }
        }


        /// <summary>
        /// Resolves option items, decodes values and formats the row.
        /// </summary>
        /// <param name="row">The returned fNv.</param>
        public override void TR(fNv row)
        {
            // Option item rows are rewritten first so the later steps see itemid and the other new
            // columns.
            if (vO.qv(this.cnq, "productoptionitems"))
            {
                ResolveOptionItem(row);
            }

            if (decodeValues)
            {
                for (int i = 0; i < this.cnp.X(); i++)
                {
                    string colName = this.cnp.u(i).GetColumnName();

                    // Only single-valued, non-empty columns are decoded; repeated values keep
                    // their raw form.
                    if (row.JA(colName) == 1 && !vO.FU(row.Je(colName)))
                    {
                        row.Vx(colName, vO.FT(row.Je(colName)));
                    }
                }
            }
            FormatRow(row);
        }

        /// <summary>
        /// Set the next page key value if the total count exceeds the result count.
        /// </summary>
        /// <param name="row">The returned fNv.</param>
        public override void Tg(fNv row)
        {
            // Missing or unreadable counts read as 0, which means no next page.
            int totalCount = vO.Z(row.Je("totalcount"), 0);
            int resultCount = vO.Z(row.Je("resultcount"), 0);

            // If there is a next page of results after adding the current page, set paging key value on the current row.
            if (totalCount > resultCount)
            {
                // The next key is the current page plus one; with pageNumber 3, the key is "4".
                row.Vx("rows@next", (this.pageNumber + 1).ToString());
            }
        }


        /// <summary>
        /// Outputs the row if it holds a key value.
        /// </summary>
        /// <param name="row">The returned fNv.</param>
        public override void Tz(fNv row)
        {
            // Only output rows for which there is a value in the internalname column.
            // This prevents "empty" rows that the service can include from being propogated to the output.
            if (!vO.FU(row.Je(this.keyColumn)))
            {
                base.K.JK();
            }
        }

        /// <summary>
        /// Determines which option is declared in table.
        /// </summary>
        /// <param name="row">The returned fNv.</param>
        private void ResolveOptionItem(fNv row)
        {
            string optionKeyID = "";
            // Option set 1 takes priority over set 2; a row with neither is left unchanged.
            if (!vO.FU(row.Je("option_option_name1_items_item_item_id")))
            {
                optionKeyID = "1";
            }
            else if (!vO.FU(row.Je("option_option_name2_items_item_item_id")))
            {
                optionKeyID = "2";
            }

            if (!vO.FU(optionKeyID))
            {
                string colTail = "option_option_name" + optionKeyID + "_items_item_";
                // Option item rows use itemid as the key column.
                keyColumn = "itemid";

                row.Vx("optionnumber", optionKeyID);
                row.Vx("itemid", row.Je(colTail + "item_id"));
                row.Vx("itemname", vO.FT(row.Je(colTail + "item_name")));
                row.Vx("default", vO.FT(row.Je(colTail + "default")));

            }
        }

        /// <summary>
        /// Performs other data manipulation as required, such as ADO.Net-standard datetime format.
        /// </summary>
        /// <param name="row">The returned fNv.</param>
        private void FormatRow(fNv row)
        {

            // Collect the column definitions on the first row.
            if (this.M == 1)
            {
                EvdeFen.Sql.ColumnInfo[] cl = this.cnp.C();

                for (int i = 0; i < cl.Length; i++)
                {
                    EvdeFen.Sql.ColumnInfo c = cl[i];

                    // The first key column with no reference becomes the output key, unless
                    // ResolveOptionItem already set one.
                    if (vO.FU(keyColumn) && c.GetIsKey() && vO.FU(c.GetReference()))
                    {
                        keyColumn = vO.Fk(c.GetColumnName());
                    }

                    // Convert DateTime data to ADO.Net-standard format.
                    if (c.GetDataType() == 6)
                    {
                        this.dateTimeColumns.Add(c.GetColumnName());
                    }

                    if (!vO.FU(c.GetExtraInfo("other:indexinternalname")))
                    {
                        this.indexedColumns.X(c.GetColumnName(), c.GetExtraInfo("other:indexinternalname"));
                    }
                    if (!vO.FU(c.GetExtraInfo("other:aggregate")))
                    {
                        this.aggregateColumns.Add(c.GetColumnName());
                    }
                }
            }

            // Set defined DateTime type to ADO.Net-standard format.
            using (frr<string> itr = this.dateTimeColumns.j())
            {
                while (itr.MoveNext())
                {
                    string colName = itr.Current;

                    string DT = row.Je(colName);
                    if (DT != null)
                    {
                        // "0" means no date and becomes empty.
                        if (DT.Equals("0")){
                            DT = "";
                        }
                        else if (DT.Length == 10 && DT.IndexOf('/') < 0)
                        {
                            // A 10-character value with no '/' gets "0000" appended, so
                            // "2024010112" becomes "20240101120000".
                            DT = DT + "0000";
                        }
                        // Values longer than 10 characters get the +09:00 offset unless they
                        // already end with it; shorter ones are left without an offset.
                        if (DT.Length > 10 && !vO.y(DT, "+09:00", false))
                        {
                            DT = DT + "+09:00";
                        }
                        row.Vx(colName, DT);
                    }
                }
            }

            // Set aggregate column to its value in the same element.
            using (frr<string> itr = this.aggregateColumns.j())
            {
                while (itr.MoveNext())
                {
                    string colName = itr.Current;

                    // Get value in the same element.
                    fuI joined = new fuI();
                    // All repeated values of the column are joined with no separator into one
                    // string.
                    int len = row.JA(colName);

                    for (int i = 0; i < len; i++)
                    {
                        joined.no(row.Vh(colName, i));
                    }

                    // And set it to the row.
                    row.Vx(colName, joined.ToString());
                }
            }

            // Set indexed column to its value in the same element.
            frO itr2 = this.indexedColumns.r();
            while (itr2.nD())
            {
                string colName = (string)itr2.Jz();

                // Scan pointing at value in the same element and append value as index identified.
                string[] defArray = vO.qp(this.indexedColumns.q(colName), ";");
                // The setting reads "refName;index"; an index that cannot be read as a number
                // gives -1 and the column is skipped.
                string refName = defArray[0];
                int index = vO.Z(defArray[1], -1);

                // The indexed value replaces the column only when it exists and is not empty.
                if (index > -1 && !vO.FU(row.Vh(refName, index)))
                {
                    row.Vx(colName, row.Vh(refName, index));
                }
            }
        }
    }

    /// <summary>
    /// A base class for implementing Test Connection.
    /// </summary>
    internal abstract class Xpq : XNK, fe
    {
        /// <summary>
        /// Updates the connection to use the correct resource(s) and adds method-specific parameters.
        /// </summary>
        public abstract void TU();

        /// <summary>
        /// Adds connection properties that are specifically required to perform a test connection.
        /// </summary>
        /// <param name="cmdlet">The Cmdlet implementing the TestConnection method.</param>
        public virtual void b(fqf cmdlet)
        {
            // Add any cmdlet connection properties defined in this subclass.
            this.d(cmdlet);

            // Execute the test connection stored procedure.
            this.q();
        }

        /// <summary>
        /// Adds connection properties that are consistent to all derived stored procedures.
        /// </summary>
        /// <param name="cmdlet">The Cmdlet implementing this stored procedure.</param>
        public virtual void d(fqf cmdlet)
        {
            // Handle updating connection properties as defined in the ProcImpl class.
            this.To(cmdlet);

            // The default is to connect to root resource.
            ((XNA)this).C = "/";
            ((XNA)this).v = "get";
        }

        /// <summary>
        /// Executes the stored procedure.
        /// </summary>
        public virtual void q()
        {

            // Update the connection properties for each test connection implementation.
            TU();

            // These are set after TU so that its URL, verb and repeat element are the ones used.
            this.S.Vx("repeatelementxpath", ((XNA)this).C);
            this.S.Vx("requesttype", ((XNA)this).v);
            this.S.Vx("url", this.I);
            // The connection test sends a single request and handles no rows through a callback.
            this.K.xP(this.T, this.S);
        }

        /// <summary>
        /// Returns the IDs of any generated objects such as temporary tables to the server.
        /// </summary>
        /// <returns>Any object IDs for further reference by subsequent calls.</returns>
        public string D()
        {
            string z = "";
            return z;
        }
    }

    /// <summary>
    /// A concrete subclass for implementing Test Connection.
    /// </summary>
    internal class Xpg : Xpq
    {
        /// <summary>
        /// Updates the connection to use the correct resource(s).
        /// </summary>
        public override void TU()
        {
            // Runs a member search with the members access code.
            ((XNA)this).v = "post";
            ((XNA)this).C = "result_data";
            // The test runs a member search, so it needs the shop id and the members access code.
            this.I = cnr + Xpv.t.q("membersaccesscode");
            this.S.Vx("callingoperation", "testconnection");

            this.S.Vx("postdata","shop_id=" + this.S.Je("shopid") + "&auth_code=" + this.S.Je("membersaccesscode") + "&process=search");
        }
    }

    /// <summary>
    /// A base implementation for calling other stored procedures to update rows into a REST service.
    /// </summary>
    internal abstract class XpN : XNK, fe, Ku, XNq
    {

        /// <summary>
        /// The connection object.
        /// </summary>
        protected Tr R;

        /// <summary>
        /// The name of the table identified in the query.
        /// </summary>
        protected string coe;

        /// <summary>
        /// The individual row(s) to be updated.
        /// </summary>
        protected frB<fNv> X = new frB<fNv>();

        /// <summary>
        /// The columns identified in the update statement.
        /// </summary>
        protected EvdeFen.Sql.ColumnInfo[] S = null;

        /// <summary>
        /// Updates HTTP request connection properties that are specifically required for the
        /// stored procedures in this cmdlet.
        /// </summary>
        public abstract void TK();

        /// <summary>
        /// Performs the update stored procedure.
        /// </summary>
        /// <param name="cmdlet">The cmdlet that this stored procedure implementation belongs to.</param>
        public virtual void b(fqf cmdlet)
        {

            // Update the HTTP connection properties that are specific to this stored procedure.
            this.TT(cmdlet);

            // Perform the update.
            this.TV();

        }

        /// <summary>
        /// Updates HTTP request connection properties that are used consistently for all update operations.
        /// </summary>
        /// <param name="cmdlet">The cmdlet that this stored procedure implementation belongs to.</param>
        public virtual void TT(fqf cmdlet)
        {
            // Update properties using the base implementation.
            this.To(cmdlet);

            // Update basic properties defined here.
            ((XNA)this).v = "patch";
            ((XNA)this).C = "/";
        }

        /// <summary>
        /// Generic implementation that performs the update statement.
        /// </summary>
        public virtual void TV()
        {
            // Attempt to retrieve the table definition from the metadata.
            if (this.B.GetUpdate().GetSelect() != null)
            {
                // The table comes from the SELECT attached to the UPDATE; without one, TK builds
                // the request instead.
                this.coe = this.B.GetUpdate().GetSelect().GetTableName();

                // Fetch information about the table that will be updated.
                this.R = this.F.r();
                fNv[] columns;
                try
                {
                    // An empty table name skips the schema lookup; any lookup failure is rethrown
                    // as vJ.
                    columns = vO.FU(this.coe) ? null : this.R.hU(this.coe);
                }
                catch (System.Exception ex)
                {
                    throw new vJ(vO.qF(ex));
                }
                // Update the column values with request data from the statement.
                TF(columns);

            }
            else
            {
                // No table definition found. Use subclass specific implementation. 
                this.TK();
            }

            // If the implementation can't find the URI immediately, don't call the server.
            if (vO.FU(this.I))
            {
                // With no URL no request is sent and nothing is output.
                return;
            }

            base.S.Vx("url", this.I);
            base.S.Vx("repeatelementxpath", ((XNA)this).C);
            base.S.Vx("requesttype", ((XNA)this).v);

            this.K.cD(this.T, base.S, this);

            // If there is an associated table, we can try to figure out the response by locating the
            // columns in the response metadata instead of matching up result rows and added columns manually.
            // This is just a convenience so that they can execute the proc outside of a query (results, no
            // paging etc) and accurately get the row result back in that easy to use manner.
            if (this.R != null)
            {
                // With a table definition, the response is matched against the collected rows X;
                // otherwise rows buffered by TU are output with their count first.
                TO.F(this.S, this.R, this.X, this.K, this.coe);
            }
            else if (cnu.t() > 0)
            {
                // Output the rows collected from the response.
                XrB.G(this.K, cnu.t());
                XrB.N(this.K, cnu);
            }
        }

        /// <summary>
        /// Handles entering the update values into the internal collection.
        /// </summary>
        /// <param name="columns">All of the columns specified in the update statement.</param>
        public virtual void TF(fNv[] columns)
        {
            // Subclasses that update with a table definition must override this; the base only
            // throws.
            throw new IX("Generic Update", "You must override this method.");
        }

        /// <summary>
        /// Handles building the request to send to the server.
        /// </summary>
        /// <param name="row">The list of columns and values to send with the request.</param>
        public virtual void Tl(fNv row)
        {
            throw new IX("Generic Update", "You must override this method.");
        }

        /// <summary>
        /// Handles processing of the server response after a row has been updated.
        /// </summary>
        /// <param name="node">The element from the server response corresponding to the updated row.</param>
        public virtual void xP(fNv node)
        {
            if (this.R != null)
            {
                // R is set only when TV found a table, so this choice follows that lookup.
                this.Tl(node);
            }
            else
            {
                this.TU(node);
            }
        }

        /// <summary>
        /// Handles processing of the server response when there is no table definition. Generally used 
        /// when a stored procedure is exectued.
        /// </summary>
        /// <param name="node">The element from the server response corresponding to the updated row.</param>
        public virtual void TU(fNv node)
        {
            // Outputs the current row straight away; Xpp overrides this to buffer the node
            // instead.
            this.K.JK();
        }

        public string D() { return null; }
    }

    /// <summary>
    /// A concrete implementation for calling the generic ExecuteQuery stored procedure to update rows into a REST service.
    /// </summary>
    internal class Xpp : XpN
    {

        /// <summary>
        /// Updates HTTP request connection properties that are specifically required for the
        /// stored procedures in this cmdlet.
        /// </summary>
        public override void TK()
        {

            // Update the basic properties of the request.
            ((XNA)this).C = "result_data";

            // Get the URL from the connection information.
            cns.y();
            // cns.y() must run first so that the URL and parameters come from the current table
            // information.
            I = cns.j();

            // Get the HTTP request parameters from the table information.
            this.y(cns.q());
        }

        /// <summary>
        /// Handles building the response set to return.
        /// </summary>
        /// <param name="node">The element from the server response corresponding to the updated row.</param>
        public override void TU(fNv node)
        {
            // Buffered nodes are written by TV after the request.
            cnu.Add(node);
        }
    }

    /// <summary>
    /// A base implementation for calling internal metadata stored procedures.
    /// </summary>
    internal abstract class Xpr : XNK, fe
    {

        /// <summary>
        /// Modifies http connection data with to suit needs of the stored procedure call implemented, then calls the call method.
        /// </summary>
        public virtual void b(fqf cmdlet)
        {
            // Update the HTTP connection properties that are specific to this stored procedure.
            this.To(cmdlet);

            // Perform the invoke. 
            this.d();

            // Analyze response.
            TO.Q(cmdlet, new fYB<string, fNY>(), new object(), true);
        }

        public override void Th()
        {

        }

        /// <summary>
        /// Initiate technical call to a RESTful endpoint, targeting internal metadata methods.
        /// </summary>
        public virtual void d()
        {
            // Uses a fresh fT with the current connection properties for each call.
            this.K.xJ(new fT(), this.S);
        }


        public string D() { return ""; }
    }

    /// <summary>
    /// An internal class for storing variables of an __Input__ row value. XPath where the value is located, and extra information such as next table name and column name.
    /// </summary>
    internal class Xpu
    {
        private EvdeFen.Sql.ColumnInfo column = null;
        private String name;
        private EvdeFen.Sql.ComparisonType comparison = EvdeFen.Sql.ComparisonType.NONE;
        private String value;
        private String reference;
        private EvdeFen.Sql.SqlTable table;

        public Xpu() { }

        /// <summary>
        /// The constructor leaves the reference and table unset.
        /// </summary>
        public Xpu(string name, string val, EvdeFen.Sql.ComparisonType oper, EvdeFen.Sql.ColumnInfo col)
        {
            this.name = name;
            comparison = oper;
            this.value = val;
            this.column = col;
        }

        public EvdeFen.Sql.ColumnInfo X()
        {
            return column;
        }

        public void G(EvdeFen.Sql.ColumnInfo column)
        {
            this.column = column;
        }

        public String j()
        {
            return name;
        }

        public void r(String field)
        {
            name = field;
        }

        public EvdeFen.Sql.ComparisonType G()
        {
            return comparison;
        }

        public void O(EvdeFen.Sql.ComparisonType op)
        {
            comparison = op;
        }

        public String W()
        {
            return this.value;
        }

        public void p(String val)
        {
            this.value = val;
        }

        public String r()
        {
            return reference;
        }

        public EvdeFen.Sql.SqlTable f()
        {
            return table;
        }

        public void v(EvdeFen.Sql.SqlTable tableName)
        {
            table = tableName;
        }
    }

    /// <summary>
    /// Runs a statement that buffers the response rows and outputs them one page at a time.
    /// </summary>
    internal abstract class Xpm: XpA
    {
        /// <summary>
        /// The iterator is kept in the StateStore so later calls carry on the same response instead
        /// of sending a new request.
        /// </summary>
        private mA iterator = null;
        private int pageSize = 0;

        /// <summary>
        /// Outputs the next page of buffered rows, starting the request when no buffer exists yet.
        /// </summary>
        public override void TF()
        {
            // Number of rows to be buffered.
            pageSize = vO.Z(this.K.Jw("PageSize"), 1000);

            // Check for existing iterator.
            Ne stateStore = (Ne)this.K.JT("StateStore");
            iterator = (mA)stateStore.xe("ITERATOR");

            // A new request is made only when no iterator is stored; a set rows@next reads the
            // next page from the stored iterator.
            if (iterator == null || !vO.FU(this.K.Jw("rows@next")))
            {
                // If there's buffered data, pass it on as rows to the cmdlet.
                if (iterator != null)
                {
                    ReadRows();
                }
                else
                {
                    // Populate the request properties.
                    this.B();

                    // Save the new iterator to this instance variable.
                    iterator = new mA();

                    // Process/call the cmdlet.
                    iterator.N = this.K.xo(this.T, ((XNA)this).S);

                    int timeout = vO.Z(this.K.Jw("Timeout"), 300);
                    // The timeout is at least 300, so a value of 60 is raised to 300.
                    iterator.N.nJ(timeout > 300 ? timeout : 300);

                    // Up to five pages are buffered, so 5000 rows with the default page size.
                    iterator.N.ns(pageSize * 5);
                    iterator.N.nw(1);

                    // Make the iterator persist past this cmdlet object.
                    stateStore.Ig("ITERATOR", iterator);

                    // Return the next response.
                    ReadRows();
                }
            }
        }

        /// <summary>
        /// Outputs up to one page of buffered rows.
        /// </summary>
        private void ReadRows()
        {
            // Stops after pageSize rows or when the buffer runs out, whichever comes first.
            for (int counter = 0; iterator.N.JF() && counter < pageSize; counter++)
            {
                iterator.N.nV(this.K);
            }
        }
    }
}
