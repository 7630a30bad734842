/*
 * Serves XML definition scripts by name from an in-memory table keyed first by upper-cased shop
 * name and then by upper-cased file name. The static constructor builds each script as one string,
 * either by appending fragments to a fresh StringBuilder or from a single literal, and stores it
 * under a name ending in .RSD or .MIROREL. ForShop finds the shop's inner map and gives it to a
 * new instance. GetFile, HasFile, HasResource and GetFileNames then read only that map, and they
 * upper-case the names they are given so that lookups ignore case. CreateSession does not use the
 * table at all and returns a new writable item view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using App.Messaging;

namespace App.Messaging {
/// <summary>
/// Holds the built-in table (.RSD) and procedure (.MIROREL) definition scripts, grouped by shop. The
/// static constructor fills the per-shop maps once. Instances only point at one shop's map, and are
/// obtained through ForShop or ForDefaultShop.
/// </summary>
internal class ScriptRegistry {
  /// <summary>
  /// Outer table of the registry. Each key is a shop name that has already been upper-cased, and
  /// each value is that shop's map from upper-cased script file name to script text. Only the
  /// static constructor writes to it. ForShop only reads it, so after type initialisation the table
  /// does not change through this class.
  /// </summary>
  private static KeyValueMap<string,KeyValueMap<string,string>> scriptsByShop;
  /// <summary>
  /// The map this instance answers from. It starts as a new empty map, and ForShop replaces it only
  /// when the requested shop exists. An instance made for an unknown shop therefore keeps this
  /// empty map, so GetFile returns null for every name and GetFileNames returns an empty array.
  /// </summary>
  private KeyValueMap<string,string> files = new KeyValueMap<string,string>();
  /// <summary>
  /// The constructor is private, so the only way to get an instance is through ForShop or
  /// ForDefaultShop. This ensures that every instance's files field is either the empty default map
  /// or a map taken from scriptsByShop.
  /// </summary>
  private ScriptRegistry() {}
  /// <summary>
  /// The language runs this once, before ForShop, ForDefaultShop or any other access first touches
  /// scriptsByShop. The runtime also makes concurrent first callers wait until it finishes. Every
  /// script below is added to the single local map scripts, so the default shop is the only shop
  /// that has any entries. A shop name other than the default one resolves to an empty registry.
  /// </summary>
  static ScriptRegistry() {
    scriptsByShop = new KeyValueMap<string,KeyValueMap<string,string>>();
    KeyValueMap<string,string> scripts = new KeyValueMap<string,string>();
    // The shop key is upper-cased here because ForShop upper-cases its argument before the lookup.
    // The stored key and the looked-up key then match whatever case the caller passes. For
    // example, an all-lowercase spelling of the default shop name and the mixed-case literal both
    // reduce to the same upper-case key.
    scriptsByShop.Put("DrabeDex".ToUpper(), scripts);
    // One builder variable is reused for the scripts that are assembled from fragments. It starts
    // as null because each such script assigns a new StringBuilder before its first Append. The
    // scripts written as a single literal never touch it.
    System.Text.StringBuilder builder = null;

    // A new builder is created for each script so that the previous script's text is not carried
    // into the next one. The previous result has already been captured by ToString and stored with
    // Put before this assignment runs.
    builder = new System.Text.StringBuilder();
    // None of the fragments contains a line break, so each finished script is a single line. The
    // leading spaces inside each fragment only become whitespace between elements. Every script in
    // this table, whether built from fragments or given as a literal, opens and closes with this
    // same root element and namespace declaration.
    builder.Append("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">");
    builder.Append("  <mirorel:info title=\"Members\" description=\"Retrieve and query information related to members.\">");
    // This fragment puts an XML comment inside the script text itself. It labels the column list
    // in the stored string and has no effect on the C# code.
    builder.Append("    <!-- Column definitions -->");
    // This is the only column in the member script marked key="true", so it alone identifies a
    // member row. It is also one of the two columns here marked other:filterable; the other is
    // JoinDate. The name attribute is the exposed column name, and other:internalname gives the
    // differently spelled underlying field name, which here is the snake_case form.
    builder.Append("    <attr name=\"MemberId\"     key=\"true\"   xs:type=\"string\"  readonly=\"false\"      other:internalname=\"member_id\"                      other:filterable=\"true\"    desc=\"Member ID.\" />");
    builder.Append("    <attr name=\"MemberName\"                xs:type=\"string\"  readonly=\"false\"      other:internalname=\"member_name\"                                               desc=\"Member name.\"/>");
    builder.Append("    <attr name=\"MemberNameKana\"            xs:type=\"string\"  readonly=\"false\"      other:internalname=\"member_name_kana\"                                          desc=\"Member name phonetic.\"/> ");
    // This is the most heavily annotated column in the script. readonly="true" sets it apart from
    // the other columns, which are marked readonly="false". other:filters lists five comparison
    // operators separated by commas. other:rangefilters names two parameters separated by a
    // semicolon. other:dateformat uses the .NET pattern for an eight-digit year, month and day
    // with no separators. other:orders holds a semicolon pair. Its numbers are not explained by
    // this code and should be copied as they are.
    builder.Append("    <attr name=\"JoinDate\"                  xs:type=\"date\"    readonly=\"true\"       other:internalname=\"join_date\"   other:orders=\"1;0\" other:filterable=\"true\"    other:filters=\"=,<,<=,>,>=\"   other:rangefilters=\"join_date_from;join_date_to\"   other:dateformat=\"yyyyMMdd\"  desc=\"Date of registration.\"/>");
    builder.Append("    <attr name=\"GroupId\"                   xs:type=\"integer\" readonly=\"false\"      other:internalname=\"group_id\"                       desc=\"Member group ID.\"/>");
    builder.Append("    <attr name=\"GroupName\"                 xs:type=\"string\"  readonly=\"false\"      other:internalname=\"group_name\"                     desc=\"Member group name.\"/>");
    // This column, like Sex, Birthday and Memo, has no other:internalname attribute. For these
    // columns the script gives only the exposed name. Any other:internalname added later would
    // change which underlying field the column refers to.
    builder.Append("    <attr name=\"Email\"                     xs:type=\"string\"  readonly=\"false\"                                                          desc=\"Member email address.\"/>");
    builder.Append("    <attr name=\"MemberPassword\"            xs:type=\"string\"  readonly=\"false\"      other:internalname=\"member_password\"                desc=\"Member password - specified on an Insert.\"/>");
    // The values attribute lists the allowed values as a comma-separated set, here the two letters
    // Y and N. The same Y/N pattern appears on LoginEmail, and the 0/1 pattern appears on Sex and
    // on the GetDeleted input.
    builder.Append("    <attr name=\"EmailMagazineReceive\"      xs:type=\"string\"  readonly=\"false\"      other:internalname=\"email_magazine_receive\"  values=\"Y,N\"     desc=\"Indicator whether to receive mail magazine - Y: Wish to distribute e-mail newsletter, N: I do not wish to deliver e-mail newsletters.\"/>");
    builder.Append("    <attr name=\"Sex\"                       xs:type=\"integer\" readonly=\"false\"      values=\"0,1\"                                        desc=\"Member gender - 0: Male 1: Female.\"/>");
    builder.Append("    <attr name=\"Birthday\"                  xs:type=\"date\"    readonly=\"false\"      other:dateformat=\"yyyyMMdd\"                         desc=\"Member birthday.\"/>");
    builder.Append("    <attr name=\"MemberPoint\"               xs:type=\"integer\" readonly=\"false\"      other:internalname=\"member_point\"                   desc=\"Store shop points owned by members.\"/>");
    builder.Append("    <attr name=\"MemberPointExpireDate\"     xs:type=\"date\"    readonly=\"false\"      other:internalname=\"member_point_expire_date\"   other:dateformat=\"yyyyMMdd\"     desc=\"Owned shop point expiration date.\"/>");
    builder.Append("    <attr name=\"RecommendMemberId\"         xs:type=\"string\"  readonly=\"false\"      other:internalname=\"recommand_member_id\"            desc=\"Store introducer's member ID.\"/>");
    builder.Append("    <attr name=\"HomePost\"                  xs:type=\"string\"  readonly=\"false\"      other:internalname=\"home_post\"                      desc=\"Home zip code.\"/>");
    builder.Append("    <attr name=\"HomePrefectureCode\"        xs:type=\"string\"  readonly=\"false\"      other:internalname=\"home_prefecture_code\"           desc=\"Home prefecture code.\"/>");
    builder.Append("    <attr name=\"HomePrefecture\"            xs:type=\"string\"  readonly=\"false\"      other:internalname=\"home_prefecture\"                desc=\"Home prefecture name.\"/>");
    builder.Append("    <attr name=\"HomeAddress1\"              xs:type=\"string\"  readonly=\"false\"      other:internalname=\"home_address1\"                  desc=\"Home address.\"/>");
    builder.Append("    <attr name=\"HomeAddress2\"              xs:type=\"string\"  readonly=\"false\"      other:internalname=\"home_address2\"                  desc=\"Other address.\"/>");
    builder.Append("    <attr name=\"HomePhone\"                 xs:type=\"string\"  readonly=\"false\"      other:internalname=\"home_phone\"                     desc=\"Home phone number.\"/>");
    builder.Append("    <attr name=\"HomeFax\"                   xs:type=\"string\"  readonly=\"false\"      other:internalname=\"home_fax\"                       desc=\"Home fax number.\"/>");
    builder.Append("    <attr name=\"MobilePhone\"               xs:type=\"string\"  readonly=\"false\"      other:internalname=\"mobile_phone\"                   desc=\"Mobile phone number.\"/>");
    builder.Append("    <attr name=\"MobileEmail\"               xs:type=\"string\"  readonly=\"false\"      other:internalname=\"mobile_email\"                   desc=\"Mobile email address.\"/>");
    builder.Append("    <attr name=\"OfficeName\"                xs:type=\"string\"  readonly=\"false\"      other:internalname=\"office_name\"                    desc=\"Company name.\"/>");
    builder.Append("    <attr name=\"OfficeNameKana\"            xs:type=\"string\"  readonly=\"false\"      other:internalname=\"office_name_kana\"               desc=\"Company name phonetic.\"/>");
    builder.Append("    <attr name=\"OfficeDepartment\"          xs:type=\"string\"  readonly=\"false\"      other:internalname=\"office_department\"              desc=\"Company department.\"/>");
    builder.Append("    <attr name=\"OfficePost\"                xs:type=\"string\"  readonly=\"false\"      other:internalname=\"office_post\"                    desc=\"Company zip code.\"/>");
    builder.Append("    <attr name=\"OfficePrefectureCode\"      xs:type=\"string\"  readonly=\"false\"      other:internalname=\"office_prefecture_code\"         desc=\"Company prefecture code.\"/>");
    builder.Append("    <attr name=\"OfficePrefecture\"          xs:type=\"string\"  readonly=\"false\"      other:internalname=\"office_prefecture\"              desc=\"Company prefecture name.\"/>");
    builder.Append("    <attr name=\"OfficeAddress\"             xs:type=\"string\"  readonly=\"false\"      other:internalname=\"office_address\"                 desc=\"Company address.\"/>");
    builder.Append("    <attr name=\"OfficePhone\"               xs:type=\"string\"  readonly=\"false\"      other:internalname=\"office_phone\"                   desc=\"Company phone number.\"/>");
    // The seven AdditionalOption columns differ only by their trailing digit, in both the exposed
    // name and the internal name. Keep the two numbers equal when adding or renaming one.
    builder.Append("    <attr name=\"AdditionalOption1\"         xs:type=\"string\"  readonly=\"false\"      other:internalname=\"additional_option1\"             desc=\"Additional input item 1.\"/>");
    builder.Append("    <attr name=\"AdditionalOption2\"         xs:type=\"string\"  readonly=\"false\"      other:internalname=\"additional_option2\"             desc=\"Additional input item 2.\"/>");
    builder.Append("    <attr name=\"AdditionalOption3\"         xs:type=\"string\"  readonly=\"false\"      other:internalname=\"additional_option3\"             desc=\"Additional input item 3.\"/>");
    builder.Append("    <attr name=\"AdditionalOption4\"         xs:type=\"string\"  readonly=\"false\"      other:internalname=\"additional_option4\"             desc=\"Additional input item 4.\"/>");
    builder.Append("    <attr name=\"AdditionalOption5\"         xs:type=\"string\"  readonly=\"false\"      other:internalname=\"additional_option5\"             desc=\"Additional input item 5.\"/>");
    builder.Append("    <attr name=\"AdditionalOption6\"         xs:type=\"string\"  readonly=\"false\"      other:internalname=\"additional_option6\"             desc=\"Additional input item 6.\"/>");
    builder.Append("    <attr name=\"AdditionalOption7\"         xs:type=\"string\"  readonly=\"false\"      other:internalname=\"additional_option7\"             desc=\"Additional input item 7.\"/>");
    builder.Append("    <attr name=\"LoginEmail\"                xs:type=\"string\"  readonly=\"false\"      other:internalname=\"login_email\"  values=\"Y,N\"    desc=\"Mail address authentication setting - Y: allow member login with e-mail address N: do not allow member login with e-mail address.\"/>");
    builder.Append("    <attr name=\"Memo\"                      xs:type=\"string\"  readonly=\"false\"                                                            desc=\"Member information memo.\"/>     ");
    // This is an input element, not an attr column. It sits inside the same info block but has no
    // internalname or readonly setting. It is marked filterable and takes one of the values 0 or
    // 1, which matches the default described in its desc text.
    builder.Append("    <input name=\"GetDeleted\"               xs:type=\"integer\"                        other:filterable=\"true\"      values=\"0,1\"          desc=\"Specify this as 1 to acquire deleted members. Defaults to 0 and deleted members will not be retrieved.\"/>");
    builder.Append("    </mirorel:info>");
    // The repeatelementxpath setting gives the element path whose repeats form rows for this
    // table. This script has no isSubtable setting, unlike most of the order and product child
    // scripts below, so it sets a single repeat path and no subrepeatelement entries.
    builder.Append("  <mirorel:set attr=\"repeatelementxpath\" value=\"result_data/member_list/member\"/>");
    builder.Append("  <!-- Operation definitions -->");
    // The member script is the only one in the table that defines methods other than GET. Each
    // method block calls an operation with out="toout" and then pushes the item named toout. The
    // four blocks have the same structure and differ only in the method name and the operation
    // suffix: Select, Insert, Update and Delete.
    builder.Append("  <mirorel:script method=\"GET\">");
    builder.Append("    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("  <mirorel:script method=\"POST\">");
    builder.Append("    <mirorel:call op=\"drabedexadoInsert\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    // This block uses MERGE as the method for the Update operation. GET maps to Select, POST to
    // Insert and DELETE to Delete.
    builder.Append("  <mirorel:script method=\"MERGE\">");
    builder.Append("    <mirorel:call op=\"drabedexadoUpdate\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("  <mirorel:script method=\"DELETE\">");
    builder.Append("    <mirorel:call op=\"drabedexadoDelete\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("</mirorel:script>");

    // Put must run before the builder is replaced on the next line. ToString copies out the
    // accumulated text at this point, and after the reassignment the old builder is unreachable.
    // All file names are written here already in upper case because GetFile upper-cases its lookup
    // key.
    scripts.Put("MEMBERS.RSD", builder.ToString());
    builder = new System.Text.StringBuilder();
    builder.Append("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">");
    builder.Append("  <mirorel:info title=\"OrderDeliveries\" description=\"Returns data regarding shipping destinations.\">");
    builder.Append("    <!-- Column definitions -->");
    // This column has a reference attribute pointing at Orders.OrderNumber, which links this child
    // table to the key column of the ORDERS.RSD script. Several order child scripts carry the same
    // reference. OrderDeliveryLineItems instead points at OrderDeliveries.OrderNumber.
    builder.Append("    <attr name=\"OrderNumber\"  key=\"true\"    xs:type=\"string\"      other:internalname=\"ordernum\"       other:filterable=\"true\"        reference=\"Orders.OrderNumber\"                                     desc=\"Order number.\" />");
    // Date has no other:internalname attribute. Its dateformat pattern adds hours, minutes and
    // seconds to the eight-digit date form, which fits its xs:type of datetime. Its rangefilters
    // names the pair start;end rather than the member script's join_date pair.
    builder.Append("    <attr name=\"Date\"                       xs:type=\"datetime\"    other:dateformat=\"yyyyMMddHHmmss\"   other:filterable=\"true\"        other:rangefilters=\"start;end\"     other:filters=\"=,<,<=,>,>=\"     desc=\"Order date.\"/>");
    // A second key="true" column, so a delivery row is identified by OrderNumber and DeliveryId
    // together. An order with two deliveries produces two rows that share an OrderNumber and
    // differ in DeliveryId.
    builder.Append("    <attr name=\"DeliveryId\"   key=\"true\"    xs:type=\"integer\"     other:internalname=\"deliveries_delivery_delivery_id\"               desc=\"Id of the order delivery.\"/>");
    builder.Append("    <attr name=\"DeliveryNumber\"             xs:type=\"string\"      other:internalname=\"deliveries_delivery_daliverynum\"               desc=\"Shipping slip number.\"/>");
    builder.Append("    <attr name=\"DeliveryOrder\"              xs:type=\"integer\"     other:internalname=\"deliveries_delivery_delivery_order\"            desc=\"Shipping instructions - 0: not instructed, 1: shipping instructed, 2: shipping preparation in progress\"/>");
    builder.Append("    <attr name=\"Status\"                     xs:type=\"integer\"     other:internalname=\"deliveries_delivery_delivery_status\"           desc=\"Status of the order delivery.\"/>");
    builder.Append("    <attr name=\"OfficeName\"                 xs:type=\"string\"      other:internalname=\"deliveries_delivery_office_name\"               desc=\"Destination company name.\"/>");
    builder.Append("    <attr name=\"OfficeNameKana\"             xs:type=\"string\"      other:internalname=\"deliveries_delivery_office_name_kana\"          desc=\"Destination company name phonetic.\"/>");
    builder.Append("    <attr name=\"Department\"                 xs:type=\"string\"      other:internalname=\"deliveries_delivery_department\"                desc=\"Destination department name.\"/>");
    builder.Append("    <attr name=\"Name\"                       xs:type=\"string\"      other:internalname=\"deliveries_delivery_name\"                      desc=\"Destination name.\"/>");
    builder.Append("    <attr name=\"NameKana\"                   xs:type=\"string\"      other:internalname=\"deliveries_delivery_kana\"                      desc=\"Destination name phonetic.\"/>");
    builder.Append("    <attr name=\"PhoneNumber\"                xs:type=\"string\"      other:internalname=\"deliveries_delivery_tel\"                       desc=\"Destination phone number.\"/>");
    builder.Append("    <attr name=\"Zip\"                        xs:type=\"string\"      other:internalname=\"deliveries_delivery_zip\"                       desc=\"Destination postal code.\"/>");
    builder.Append("    <attr name=\"Area\"                       xs:type=\"string\"      other:internalname=\"deliveries_delivery_area\"                      desc=\"Destination prefecture.\"/>");
    builder.Append("    <attr name=\"Address\"                    xs:type=\"string\"      other:internalname=\"deliveries_delivery_address\"                   desc=\"Destination street address.\"/>");
    builder.Append("    <attr name=\"DeliveryDate\"               xs:type=\"date\"        other:internalname=\"deliveries_delivery_deliverydate\"              desc=\"Desired delivery day.\"/>");
    builder.Append("    <attr name=\"DeliveryTime\"               xs:type=\"string\"      other:internalname=\"deliveries_delivery_deliverytime\"              desc=\"Desired delivery time.\"/>");
    builder.Append("    <attr name=\"ScheduledShippingDate\"      xs:type=\"date\"        other:internalname=\"deliveries_delivery_scheduled_shipping_date\"   desc=\"Estimated shipping date.\"/>");
    builder.Append("    <attr name=\"ShippingDate\"               xs:type=\"datetime\"    other:internalname=\"deliveries_delivery_shipping_date\"             desc=\"Delivery completion date and time.\"/>");
    builder.Append("    <attr name=\"Carrier\"                    xs:type=\"string\"      other:internalname=\"deliveries_delivery_carrier\"                   desc=\"Delivery trader code.\"/>    ");
    // Canceled is a filterable input limited to 0 or 1, matching the input on the other order
    // scripts. It is a request parameter, not a column of the returned rows.
    builder.Append("    <input name=\"Canceled\"    xs:type=\"integer\"   other:filterable=\"true\"   values=\"0,1\"  desc=\"Specify this as 1 to acquire canceled orders. Defaults to 0 and canceled orders will not be retrieved.\"/>");
    builder.Append("  </mirorel:info>");
    // isSubtable is set to true here and on the other child scripts. These scripts combine a
    // top-level repeat path with one or more subrepeatelement paths. The two top-level tables,
    // Orders and Products, and the member script do not set it.
    builder.Append("  <mirorel:set attr=\"isSubtable\" value=\"true\"/>");
    builder.Append("  <mirorel:set attr=\"repeatelementxpath\" value=\"/orders/order/\"/>");
    // The sub-repeat path extends the top-level /orders/order/ path by deliveries/delivery/. The
    // internal names above all begin with deliveries_delivery_, which matches those path segments
    // joined by underscores.
    builder.Append("  <mirorel:set attr=\"subrepeatelement#1\" value=\"/orders/order/deliveries/delivery/\"/>");
    builder.Append("  <!-- Operation definitions -->");
    builder.Append("  <mirorel:script method=\"GET\">");
    builder.Append("    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("</mirorel:script>");

    scripts.Put("ORDERDELIVERIES.RSD", builder.ToString());
    builder = new System.Text.StringBuilder();
    builder.Append("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">");
    builder.Append("  <mirorel:info title=\"OrderDeliveryCarriages\" description=\"Returns data regarding delivery carriage.\">");
    builder.Append("    <!-- Column definitions -->    ");
    builder.Append("    <attr name=\"OrderNumber\"    key=\"true\"  xs:type=\"string\"      other:internalname=\"ordernum\"       other:filterable=\"true\"      reference=\"Orders.OrderNumber\"          desc=\"Order number.\" />");
    // This reference chains to OrderDeliveries.DeliveryId, which is itself a key of the deliveries
    // script. A carriage row therefore points at both an order and one of its deliveries.
    builder.Append("    <attr name=\"DeliveryId\"     key=\"true\"  xs:type=\"integer\"     other:internalname=\"deliveries_delivery_delivery_id\"             reference=\"OrderDeliveries.DeliveryId\"  desc=\"Id of the order delivery.\"/>");
    builder.Append("    <attr name=\"Date\"                       xs:type=\"datetime\"    other:dateformat=\"yyyyMMddHHmmss\"   other:filterable=\"true\"      other:rangefilters=\"start;end\"          other:filters=\"=,<,<=,>,>=\"     desc=\"Order date.\"/>");
    // The @ in this internal name separates an attribute name from the element path. The element
    // path is deliveries_delivery_carriage, which matches the sub-repeat path
    // /orders/order/deliveries/delivery/carriage/. CarriageDetail uses the same path with no @
    // part. CarriageName is a third key column, so a row is identified by order number, delivery
    // id and carriage name.
    builder.Append("    <attr name=\"CarriageName\"   key=\"true\"  xs:type=\"string\"      other:internalname=\"deliveries_delivery_carriage@name\"                                                   desc=\"Shipping method name.\"/>");
    builder.Append("    <attr name=\"CarriagePrice\"              xs:type=\"integer\"     other:internalname=\"deliveries_delivery_carriage@price\"                                                  desc=\"Shipping method price.\"/>");
    builder.Append("    <attr name=\"CarriageCost\"               xs:type=\"integer\"     other:internalname=\"deliveries_delivery_carriage@commission\"                                             desc=\"Shipping fee.\"/>");
    builder.Append("    <attr name=\"CarriageDetail\"             xs:type=\"string\"      other:internalname=\"deliveries_delivery_carriage\"                                                        desc=\"Shipping details.\"/>       ");
    builder.Append("    <attr name=\"CarriageCommodityBarcode\"   xs:type=\"string\"      other:internalname=\"deliveries_delivery_carriage_commodity@barcode\"                                      desc=\"Commodity barcode.\"/>       ");
    builder.Append("    <attr name=\"CarriageCommodityName\"      xs:type=\"string\"      other:internalname=\"deliveries_delivery_carriage_commodity@name\"                                         desc=\"Commodity name.\"/>        ");
    builder.Append("  </mirorel:info>");
    builder.Append("  <mirorel:set attr=\"isSubtable\"           value=\"true\"/>");
    builder.Append("  <mirorel:set attr=\"repeatelementxpath\"   value=\"/orders/order/\"/>");
    builder.Append("  <mirorel:set attr=\"subrepeatelement#1\"   value=\"/orders/order/deliveries/delivery/\"/>");
    // The numbered subrepeatelement entries form a chain, and each path adds segments to the one
    // before it. In this script #1 ends at delivery/ and #2 adds carriage/. Keep this prefix
    // relationship if a level is added or renamed.
    builder.Append("  <mirorel:set attr=\"subrepeatelement#2\"   value=\"/orders/order/deliveries/delivery/carriage/\"/>   ");
    builder.Append("  <!-- Operation definitions -->");
    builder.Append("  <mirorel:script method=\"GET\">");
    builder.Append("    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("</mirorel:script>");

    scripts.Put("ORDERDELIVERYCARRIAGES.RSD", builder.ToString());
    builder = new System.Text.StringBuilder();
    builder.Append("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">");
    builder.Append("  <mirorel:info title=\"OrderDeliveryLineItems\" description=\"Returns data regarding order delivery specific items.\">");
    builder.Append("    <!-- Column definitions -->");
    // Unlike the sibling scripts, this OrderNumber references OrderDeliveries.OrderNumber rather
    // than Orders.OrderNumber. Together with the DeliveryId reference, it ties each line item to a
    // delivery row.
    builder.Append("    <attr name=\"OrderNumber\"      key=\"true\"  xs:type=\"string\"      other:internalname=\"ordernum\"       other:filterable=\"true\"    reference=\"OrderDeliveries.OrderNumber\"      desc=\"Order number.\" />");
    builder.Append("    <attr name=\"Date\"                         xs:type=\"datetime\"    other:rangefilters=\"start;end\"      other:filterable=\"true\"    other:filters=\"=,<,<=,>,>=\"                  desc=\"Order date.\"/>");
    builder.Append("    <attr name=\"DeliveryId\"       key=\"true\"  xs:type=\"integer\"     other:internalname=\"deliveries_delivery_delivery_id\"           reference=\"OrderDeliveries.DeliveryId\"       desc=\"Id of the order delivery.\"/>");
    // This is the third key column. A delivery line item is identified by order number, delivery
    // id and system product code together.
    builder.Append("    <attr name=\"BrandCode\"        key=\"true\"  xs:type=\"string\"      other:internalname=\"deliveries_delivery_commodities_commodity_brandcode\"                                    desc=\"System product code.\"/>");
    builder.Append("    <attr name=\"OriginalCode\"                 xs:type=\"string\"      other:internalname=\"deliveries_delivery_commodities_commodity_orgcode\"                                      desc=\"Original product code.\"/>");
    builder.Append("    <attr name=\"Name\"                         xs:type=\"string\"      other:internalname=\"deliveries_delivery_commodities_commodity_name\"                                         desc=\"Product name.\"/>");
    builder.Append("    <attr name=\"Price\"                        xs:type=\"integer\"     other:internalname=\"deliveries_delivery_commodities_commodity_price\"                                        desc=\"Selling price.\"/>");
    builder.Append("    <attr name=\"Point\"                        xs:type=\"integer\"     other:internalname=\"deliveries_delivery_commodities_commodity_point\"                                        desc=\"Product points.\"/>");
    builder.Append("    <attr name=\"Amount\"                       xs:type=\"integer\"     other:internalname=\"deliveries_delivery_commodities_commodity_amount\"                                       desc=\"Order quantity.\"/>");
    builder.Append("    <attr name=\"ConsumptionTaxRate\"           xs:type=\"integer\"     other:internalname=\"deliveries_delivery_commodities_commodity_consumption_tax_rate\"                         desc=\"Sales tax rate.\"/>");
    builder.Append("    <attr name=\"Option\"                       xs:type=\"string\"      other:internalname=\"deliveries_delivery_commodities_commodity_option\"                                       desc=\"Product option names.\"/>");
    builder.Append("    <attr name=\"OriginalOptionCode\"           xs:type=\"string\"      other:internalname=\"deliveries_delivery_commodities_commodity_orgoptioncode\"                                desc=\"Original option code.\"/>");
    // NameOptions uses other:aggregate with a slash-separated path instead of an
    // other:internalname. This makes it the only column in this script whose source is given as a
    // path below the commodity element.
    builder.Append("    <attr name=\"NameOptions\"                  xs:type=\"string\"      other:aggregate=\"deliveries/delivery/commodities/commodity/nameoption\"                                      desc=\"Original option code.\"/>");
    builder.Append("    <input name=\"Canceled\"        xs:type=\"integer\"  other:filterable=\"true\"    values=\"0,1\"                       desc=\"Specify this as 1 to acquire cancelled orders. Defaults to 0 and cancelled orders will not be retrieved.\"/>");
    builder.Append("  </mirorel:info>");
    builder.Append("  <mirorel:set attr=\"isSubtable\"         value=\"true\"/>");
    builder.Append("  <mirorel:set attr=\"repeatelementxpath\" value=\"/orders/order/\"/>");
    builder.Append("  <mirorel:set attr=\"subrepeatelement#1\"   value=\"/orders/order/deliveries/delivery/\"/>");
    builder.Append("  <mirorel:set attr=\"subrepeatelement#2\"   value=\"/orders/order/deliveries/delivery/commodities/\"/>");
    // This script has the deepest nesting in the table: three numbered sub-repeat levels below
    // /orders/order/. They are delivery/, then commodities/, then commodity/. The internal names
    // begin with deliveries_delivery_commodities_commodity_ to match the deepest level.
    builder.Append("  <mirorel:set attr=\"subrepeatelement#3\"   value=\"/orders/order/deliveries/delivery/commodities/commodity/\"/>");
    builder.Append("  <!-- Operation definitions -->");
    builder.Append("  <mirorel:script method=\"GET\">");
    builder.Append("    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("</mirorel:script>");

    scripts.Put("ORDERDELIVERYLINEITEMS.RSD", builder.ToString());
    // This script is stored from a single string literal rather than through the builder. The
    // result has the same form as a built script: one line with spaces between elements. It uses
    // NoteNumber, not DeliveryId, as the second key. Its subrepeatelement #2 ends at notes/note,
    // and the @num and @title internal names read attributes of that note element.
    scripts.Put("ORDERDELIVERYNOTES.RSD", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"OrderDeliveryNotes\" description=\"Returns data regarding order delivery notes.\">    <!-- Column definitions -->    <attr name=\"OrderNumber\" key=\"true\"   xs:type=\"string\"      other:internalname=\"ordernum\"       other:filterable=\"true\"    reference=\"Orders.OrderNumber\"   desc=\"Order number.\" />    <attr name=\"Date\"                     xs:type=\"datetime\"    other:internalname=\"date\"           other:filterable=\"true\"    other:filters=\"=,<,<=,>,>=\"      other:rangefilters=\"start;end\"     desc=\"Order date.\"/>    <attr name=\"DeliveryId\"               xs:type=\"integer\"     other:internalname=\"deliveries_delivery_delivery_id\"           reference=\"OrderDeliveries.DeliveryId\"  desc=\"Delivery ID.\"/>    <attr name=\"NoteNumber\"   key=\"true\"  xs:type=\"string\"      other:internalname=\"deliveries_delivery_notes_note@num\"        desc=\"Delivery note number.\"/>    <attr name=\"NoteTitle\"                xs:type=\"string\"      other:internalname=\"deliveries_delivery_notes_note@title\"      desc=\"Delivery note title.\"/>    <attr name=\"NoteValue\"                xs:type=\"string\"      other:internalname=\"deliveries_delivery_notes_note\"            desc=\"Delivery note.\"/>    <input name=\"Canceled\"                xs:type=\"integer\"     values=\"0,1\"    other:filterable=\"true\"     desc=\"Specify this as 1 to acquire canceled orders. Defaults to 0 and canceled orders will not be retrieved.\"/>  </mirorel:info>  <mirorel:set attr=\"isSubtable\" value=\"true\"/>  <mirorel:set attr=\"repeatelementxpath\" value=\"orders/order\"/>  <mirorel:set attr=\"subrepeatelement#1\" value=\"orders/order/deliveries/delivery/\"/>  <mirorel:set attr=\"subrepeatelement#2\" value=\"orders/order/deliveries/delivery/notes/note\"/>  <!-- Operation definitions -->  <mirorel:script method=\"GET\">    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">      <mirorel:push item=\"toout\"/>    </mirorel:call>  </mirorel:script></mirorel:script>");
    builder = new System.Text.StringBuilder();
    builder.Append("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">");
    builder.Append("  <mirorel:info title=\"OrderLineItems\" description=\"Returns data regarding order details.\">");
    builder.Append("    <!-- Column definitions -->");
    builder.Append("    <attr name=\"OrderNumber\"    key=\"true\"   xs:type=\"string\"      other:internalname=\"ordernum\"         other:filterable=\"true\"    reference=\"Orders.OrderNumber\"   desc=\"Order number.\" />");
    builder.Append("    <attr name=\"Date\"                        xs:type=\"datetime\"    other:filters=\"=,<,<=,>,>=\"           other:filterable=\"true\"    other:rangefilters=\"start;end\"   desc=\"Order date.\"/>");
    builder.Append("    <attr name=\"BrandCode\"      key=\"true\"   xs:type=\"string\"      other:internalname=\"orderdetail_commodities_commodity_brandcode\"                                  desc=\"System product code.\"/>");
    builder.Append("    <attr name=\"OriginalCode\"                xs:type=\"string\"      other:internalname=\"orderdetail_commodities_commodity_orgcode\"                                    desc=\"Original product code.\"/>");
    builder.Append("    <attr name=\"Name\"                        xs:type=\"string\"      other:internalname=\"orderdetail_commodities_commodity_name\"                                       desc=\"Product name.\"/>");
    builder.Append("    <attr name=\"JanCode\"                     xs:type=\"string\"      other:internalname=\"orderdetail_commodities_commodity_jancode\"                                    desc=\"JAN code.\"/>");
    builder.Append("    <attr name=\"DiscountRate\"                xs:type=\"integer\"     other:internalname=\"orderdetail_commodities_commodity_dcrate\"                                     desc=\"Discount percentage.\"/>");
    builder.Append("    <attr name=\"Price\"                       xs:type=\"integer\"     other:internalname=\"orderdetail_commodities_commodity_price\"                                      desc=\"Product price.\"/>");
    // ShopPoints and the two following columns share one base internal name and differ only in the
    // number after the semicolon: 0, 1 and 2. They use other:indexinternalname instead of
    // other:internalname, so each column takes a separate indexed value of the same underlying
    // field.
    builder.Append("    <attr name=\"ShopPoints\"                  xs:type=\"integer\"     other:indexinternalname=\"orderdetail_commodities_commodity_point;0\"                               desc=\"Shop use points.\"/>");
    builder.Append("    <attr name=\"OBRELINPoints\"                   xs:type=\"integer\"     other:indexinternalname=\"orderdetail_commodities_commodity_point;1\"                               desc=\"OBRELIN use points.\"/>");
    builder.Append("    <attr name=\"YahooPoints\"                 xs:type=\"integer\"     other:indexinternalname=\"orderdetail_commodities_commodity_point;2\"                               desc=\"Yahoo use points.\"/>");
    builder.Append("    <attr name=\"Amount\"                      xs:type=\"integer\"     other:internalname=\"orderdetail_commodities_commodity_amount\"                                     desc=\"Order quantity.\"/>");
    builder.Append("    <attr name=\"ConsumptionTaxRate\"          xs:type=\"integer\"     other:internalname=\"orderdetail_commodities_commodity_consumption_tax_rate\"                       desc=\"Sales tax rate.\"/>");
    builder.Append("    <attr name=\"Option\"                      xs:type=\"string\"      other:internalname=\"orderdetail_commodities_commodity_option\"                                     desc=\"Product option names.\"/>");
    builder.Append("    <attr name=\"OriginalOptionCode\"          xs:type=\"string\"      other:internalname=\"orderdetail_commodities_commodity_orgoptioncode\"                              desc=\"Original option code.\"/>");
    builder.Append("    <attr name=\"NameOptions\"                 xs:type=\"string\"      other:aggregate=\"orderdetail/commodities/commodity/nameoption\"                                    desc=\"Item name options.\"/>");
    builder.Append("    <input name=\"Canceled\"        xs:type=\"integer\"     values=\"0,1\"         other:filterable=\"true\"               desc=\"Specify this as 1 to acquire cancelled orders. Defaults to 0 and cancelled orders will not be retrieved.\"/>");
    builder.Append("  </mirorel:info>");
    builder.Append("  <mirorel:set attr=\"isSubtable\" value=\"true\"/>");
    builder.Append("  <mirorel:set attr=\"repeatelementxpath\" value=\"/orders/order/\"/>");
    // A table with only one level below the top repeat uses subrepeatelement with no #n suffix.
    // The numbered form appears only where two or more levels are chained.
    builder.Append("  <mirorel:set attr=\"subrepeatelement\" value=\"/orders/order/orderdetail/commodities/commodity/\"/>");
    builder.Append("  <!-- Operation definitions -->");
    builder.Append("  <mirorel:script method=\"GET\">");
    builder.Append("    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("</mirorel:script>");

    scripts.Put("ORDERLINEITEMS.RSD", builder.ToString());
    // This is a literal like ORDERDELIVERYNOTES.RSD but one level shallower. The notes sit
    // directly under the order, so there is a single unnumbered subrepeatelement and the internal
    // names start at notes_note.
    scripts.Put("ORDERNOTES.RSD", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"OrderNotes\" description=\"Returns data regarding order notes.\">    <!-- Column definitions -->    <attr name=\"OrderNumber\" key=\"true\"   xs:type=\"string\"      other:internalname=\"ordernum\"            other:filterable=\"true\"     reference=\"Orders.OrderNumber\"        desc=\"Order number.\" />    <attr name=\"Date\"                     xs:type=\"datetime\"    other:internalname=\"date\"                other:filterable=\"true\"     other:filters=\"=,<,<=,>,>=\"      other:rangefilters=\"start;end\"     desc=\"Order date.\"/>    <attr name=\"NoteNumber\"   key=\"true\"  xs:type=\"string\"      other:internalname=\"notes_note@num\"      desc=\"Order note number.\"/>    <attr name=\"NoteTitle\"                xs:type=\"string\"      other:internalname=\"notes_note@title\"    desc=\"Order note title.\"/>    <attr name=\"NoteValue\"                xs:type=\"string\"      other:internalname=\"notes_note\"          desc=\"Order note.\"/>    <input name=\"Canceled\"        xs:type=\"integer\"     values=\"0,1\"      other:filterable=\"true\"                  desc=\"Specify this as 1 to acquire canceled orders. Defaults to 0 and canceled orders will not be retrieved.\"/>  </mirorel:info>  <mirorel:set attr=\"isSubtable\" value=\"true\"/>  <mirorel:set attr=\"repeatelementxpath\" value=\"orders/order\"/>  <mirorel:set attr=\"subrepeatelement\" value=\"orders/order/notes/note\"/>  <!-- Operation definitions -->  <mirorel:script method=\"GET\">    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">      <mirorel:push item=\"toout\"/>    </mirorel:call>  </mirorel:script></mirorel:script>");
    builder = new System.Text.StringBuilder();
    builder.Append("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">");
    builder.Append("  <mirorel:info title=\"Orders\" description=\"Returns information regarding orders.\">");
    builder.Append("    <!-- Column definitions -->");
    // This script has OrderNumber as its only key column. The child order scripts refer back to it
    // through reference attributes on their own OrderNumber columns.
    builder.Append("    <attr name=\"OrderNumber\"   key=\"true\"  xs:type=\"string\"      other:internalname=\"ordernum\"       other:filterable=\"true\"    desc=\"Order number.\" />");
    builder.Append("    <attr name=\"Date\"                      xs:type=\"datetime\"    other:rangefilters=\"start;end\"      other:filterable=\"true\"    other:filters=\"=,<,<=,>,>=\"      desc=\"Order date.\"/>");
    // Status has no internal name. The meaning of its numeric codes is given only in its desc
    // text.
    builder.Append("    <attr name=\"Status\"                    xs:type=\"integer\"                                                                    desc=\"Order status -  0: Canceled 1: Normal 99: Temporary order.\"/>");
    builder.Append("    <attr name=\"RepeatSaleCount\"           xs:type=\"integer\"     other:internalname=\"repeatsalenum\"                             desc=\"Number of subscriptions.\"/>");
    builder.Append("    <attr name=\"PaymentMethod\"             xs:type=\"string\"      other:internalname=\"paymethod\"                                 desc=\"Payment method.\"/>");
    // The paymethod@type internal name uses the @ form to read an attribute of the same paymethod
    // element that PaymentMethod reads as plain text.
    builder.Append("    <attr name=\"PaymentMethodType\"         xs:type=\"string\"      other:internalname=\"paymethod@type\"                            desc=\"Payment method type.\"/>");
    builder.Append("    <attr name=\"PaymentStatus\"             xs:type=\"integer\"     other:internalname=\"payment_status\"                            desc=\"Deposit status - 0: Not received 1: Deposit complete.\"/>");
    builder.Append("    <attr name=\"OrderMemo\"                 xs:type=\"string\"                                                                     desc=\"Notes in detailed order information\"/>");
    builder.Append("    <attr name=\"DetailTotalPrice\"          xs:type=\"integer\"     other:internalname=\"orderdetail_sumprice\"                      desc=\"Total order price.\"/>");
    builder.Append("    <attr name=\"DetailCommission\"          xs:type=\"integer\"     other:internalname=\"orderdetail_commission\"                    desc=\"Settlement fee.\"/>");
    builder.Append("    <attr name=\"DetailCommissionName\"      xs:type=\"string\"     other:internalname=\"orderdetail_commission@name\"                desc=\"Settlement name fee.\"/>");
    builder.Append("    <attr name=\"DetailPoint\"               xs:type=\"integer\"     other:internalname=\"orderdetail_point\"                         desc=\"Order points. Displayed when the point grant (rate and amount) is set in the member group setting.\"/>");
    builder.Append("    <attr name=\"DetailDiscountPrice\"       xs:type=\"integer\"     other:internalname=\"orderdetail_dcprice\"                       desc=\"Discount price. Displayed when the point grant (rate and amount) is set in the member group setting..\"/>");
    builder.Append("    <attr name=\"DetailCorrection\"          xs:type=\"integer\"     other:internalname=\"orderdetail_correction\"                    desc=\"Amendment amount.\"/>");
    builder.Append("    <attr name=\"DetailCarriage\"            xs:type=\"integer\"     other:internalname=\"orderdetail_carriage\"                      desc=\"Shipping cost.\"/>");
    builder.Append("    <attr name=\"DetailCouponName\"          xs:type=\"string\"      other:internalname=\"orderdetail_couponname\"                    desc=\"Coupon name.\"/>");
    builder.Append("    <attr name=\"DetailCouponCode\"          xs:type=\"string\"      other:internalname=\"orderdetail_couponcode\"                    desc=\"Coupon code.\"/>");
    builder.Append("    <attr name=\"DetailCouponDiscount\"      xs:type=\"integer\"     other:internalname=\"orderdetail_coupon\"                        desc=\"Coupon Discount Amount.\"/>");
    builder.Append("    <attr name=\"DetailBulkDiscount\"        xs:type=\"integer\"     other:internalname=\"orderdetail_bulk\"                          desc=\"Bulk  Discount Amount.\"/>");
    // These three columns follow the same semicolon-indexed pattern as the line-item points
    // columns. Here the shared base is orderdetail_usepoint, with indexes 0, 1 and 2.
    builder.Append("    <attr name=\"ShopPoints\"                xs:type=\"integer\"     other:indexinternalname=\"orderdetail_usepoint;0\"               desc=\"Shop use points.\"/>");
    builder.Append("    <attr name=\"OBRELINPoints\"                 xs:type=\"integer\"     other:indexinternalname=\"orderdetail_usepoint;1\"               desc=\"OBRELIN use points.\"/>");
    builder.Append("    <attr name=\"YahooPoints\"               xs:type=\"integer\"     other:indexinternalname=\"orderdetail_usepoint;2\"               desc=\"Yahoo use points.\"/>");
    builder.Append("    <attr name=\"BuyerId\"                   xs:type=\"string\"      other:internalname=\"buyer_id\"                                  desc=\"Buyer ID.\"/>");
    builder.Append("    <attr name=\"BuyerOfficeName\"           xs:type=\"string\"      other:internalname=\"buyer_office_name\"                         desc=\"Buyer company name.\"/>");
    builder.Append("    <attr name=\"BuyerOfficeNameKana\"       xs:type=\"string\"      other:internalname=\"buyer_office_name_kana\"                    desc=\"Buyer company name phonetic.\"/>");
    builder.Append("    <attr name=\"BuyerDepartment\"           xs:type=\"string\"      other:internalname=\"buyer_department\"                          desc=\"Buyer department name.\"/>");
    builder.Append("    <attr name=\"BuyerName\"                 xs:type=\"string\"      other:internalname=\"buyer_name\"                                desc=\"Buyer name.\"/>");
    builder.Append("    <attr name=\"BuyerNameKana\"             xs:type=\"string\"      other:internalname=\"buyer_kana\"                                desc=\"Buyer name phonetic.\"/>");
    builder.Append("    <attr name=\"BuyerPhoneNumber\"          xs:type=\"string\"      other:internalname=\"buyer_tel\"                                 desc=\"Buyer phone number.\"/>");
    builder.Append("    <attr name=\"BuyerPhoneNumber2\"         xs:type=\"string\"      other:internalname=\"buyer_tel2\"                                desc=\"Second buyer phone number.\"/>");
    builder.Append("    <attr name=\"BuyerEmail\"                xs:type=\"string\"      other:internalname=\"buyer_email\"                               desc=\"Buyer email address.\"/>");
    builder.Append("    <attr name=\"BuyerZip\"                  xs:type=\"string\"      other:internalname=\"buyer_zip\"                                 desc=\"Buyer postal code.\"/>");
    builder.Append("    <attr name=\"BuyerAddress\"              xs:type=\"string\"      other:internalname=\"buyer_address\"                             desc=\"Buyer street address.\"/>");
    builder.Append("    <attr name=\"BuyerMembergroupid\"        xs:type=\"integer\"     other:internalname=\"buyer_membergroup_id\"                      desc=\"Buyer member group code.\"/>");
    builder.Append("    <attr name=\"BuyerMembergroupname\"      xs:type=\"string\"      other:internalname=\"buyer_membergroup_name\"                    desc=\"Buyer member group name.\"/>");
    builder.Append("    <input name=\"Canceled\"                xs:type=\"integer\"      other:filterable=\"true\"                        values=\"0,1\"    desc=\"Specify this as 1 to acquire canceled orders. Defaults to 0 and canceled orders will not be retrieved.\"/>");
    builder.Append("  </mirorel:info>");
    // Orders is a top-level table. It sets only repeatelementxpath, with no isSubtable or
    // subrepeatelement, so each repeat of the order element produces one row.
    builder.Append("  <mirorel:set attr=\"repeatelementxpath\" value=\"/orders/order\"/>");
    builder.Append("  <!-- Operation definitions -->");
    builder.Append("  <mirorel:script method=\"GET\">");
    builder.Append("    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("</mirorel:script>");

    scripts.Put("ORDERS.RSD", builder.ToString());
    // This is the first of the product child scripts. Its repeat path is
    // result_data/product_list/product, the same path that PRODUCTS.RSD uses. Each child script
    // adds one sub-repeat below that path and links back through BrandCode, which references
    // Products.BrandCode. Here the sub-repeat is categories/category/, and the key pairs BrandCode
    // with CategoryCode.
    scripts.Put("PRODUCTCATEGORIES.RSD", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"ProductCategories\" description=\"Returns information regarding categories for the products.\">    <!-- Column definitions -->    <attr name=\"BrandCode\"     key=\"true\"  xs:type=\"string\"    other:internalname=\"brand_code\"      reference=\"Products.BrandCode\"      other:filterable=\"true\"   desc=\"System product code.\"/>    <attr name=\"CategoryCode\"  key=\"true\"  xs:type=\"string\"    other:internalname=\"categories_category_category_code\"   desc=\"Category Code.\"/>     <attr name=\"CategoryPath\"              xs:type=\"string\"    other:internalname=\"categories_category_category_path\"   desc=\"Category Path.\"/>   </mirorel:info>    <mirorel:set attr=\"isSubtable\" value=\"true\"/>  <mirorel:set attr=\"repeatelementxpath\" value=\"result_data/product_list/product\"/>  <mirorel:set attr=\"subrepeatelement\" value=\"result_data/product_list/product/categories/category/\"/>  <!-- Operation definitions -->  <mirorel:script method=\"GET\">    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">      <mirorel:push item=\"toout\"/>    </mirorel:call>  </mirorel:script></mirorel:script>");
    // Per-group prices follow the same product child pattern. The key pairs BrandCode with
    // GroupId. The internal names start with member_group_prices_member_group_price_, which
    // matches the sub-repeat segments.
    scripts.Put("PRODUCTMEMBERGROUPPRICES.RSD", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"ProductMemberGroupPrices\" description=\"Returns information regarding prices by member groups.\">    <!-- Column definitions -->    <attr name=\"BrandCode\"     key=\"true\"  xs:type=\"string\"    other:internalname=\"brand_code\"      reference=\"Products.BrandCode\"      other:filterable=\"true\"   desc=\"System product code.\"/>    <attr name=\"GroupId\"       key=\"true\"  xs:type=\"integer\"   other:internalname=\"member_group_prices_member_group_price_group_id\"     desc=\"Member group ID.\"/>    <attr name=\"GroupName\"                 xs:type=\"string\"    other:internalname=\"member_group_prices_member_group_price_group_name\"   desc=\"Member group name.\"/>    <attr name=\"Price\"                     xs:type=\"integer\"   other:internalname=\"member_group_prices_member_group_price_price\"        desc=\"Price by member group.\"/>    <attr name=\"Point\"                     xs:type=\"integer\"   other:internalname=\"member_group_prices_member_group_price_point\"        desc=\"Points by member group.\"/>    <attr name=\"PointType\"                 xs:type=\"integer\"   other:internalname=\"member_group_prices_member_group_price_point_type\"   desc=\"Point type - 0: Absolute value of point 1: Rate according to price.\"/>   </mirorel:info>    <mirorel:set attr=\"isSubtable\" value=\"true\"/>  <mirorel:set attr=\"repeatelementxpath\" value=\"result_data/product_list/product\"/>  <mirorel:set attr=\"subrepeatelement\" value=\"result_data/product_list/product/member_group_prices/member_group_price/\"/>  <!-- Operation definitions -->  <mirorel:script method=\"GET\">    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">      <mirorel:push item=\"toout\"/>    </mirorel:call>  </mirorel:script></mirorel:script>");
    builder = new System.Text.StringBuilder();
    builder.Append("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">");
    builder.Append("  <mirorel:info title=\"ProductNameOptionGroups\" description=\"Returns information related to product naming option groups and items.\">");
    builder.Append("    <!-- Column definitions -->");
    builder.Append("    <attr name=\"BrandCode\"      key=\"true\"    xs:type=\"string\"     other:internalname=\"brand_code\"                    reference=\"Products.BrandCode\"   other:filterable=\"true\"   desc=\"System product code.\"/>");
    builder.Append("    <attr name=\"NameOptionGroupId\"            xs:type=\"integer\"    other:internalname=\"name_option_group_group_id\"                                     desc=\"Insert name group ID.\"/>");
    builder.Append("    <attr name=\"NameOptionGroupLabel\"         xs:type=\"string\"     other:internalname=\"name_option_group_group_label\"                                  desc=\"Insert name group name.\"/>");
    builder.Append("    <attr name=\"NameOptionGroupDescription\"   xs:type=\"string\"     other:internalname=\"name_option_group_group_description\"                            desc=\"Insert name group description.\"/>");
    // ItemId is the second key, so a row of this table is one group item of one product. The group
    // id, label and description repeat on every item row of the same product.
    builder.Append("    <attr name=\"ItemId\"         key=\"true\"    xs:type=\"integer\"    other:internalname=\"name_option_group_group_item_item_id\"                           desc=\"Item ID.\"/>");
    builder.Append("    <attr name=\"AdminItemName\"                xs:type=\"string\"     other:internalname=\"name_option_group_group_item_admin_item_name\"                   desc=\"Administrator item name.\"/>");
    builder.Append("    <attr name=\"DisplayItemName\"              xs:type=\"string\"     other:internalname=\"name_option_group_group_item_display_item_name\"                 desc=\"Display item name.\"/> ");
    builder.Append("    <attr name=\"IsRequired\"                   xs:type=\"string\"     other:internalname=\"name_option_group_group_item_is_required\"                       desc=\"Selection requirement - Y: Required input N: Optional input.\"/> ");
    builder.Append("    <attr name=\"IsAlphabet\"                   xs:type=\"string\"     other:internalname=\"name_option_group_group_item_validation_is_alphabet\"            desc=\"Alphabetical validation - Y: Can be input N: Can not be input.\"/> ");
    builder.Append("    <attr name=\"IsNumber\"                     xs:type=\"string\"     other:internalname=\"name_option_group_group_item_validation_is_number\"              desc=\"Numerical validation - Y: Can be input N: Can not be input.\"/> ");
    builder.Append("    <attr name=\"IsSymbol\"                     xs:type=\"string\"     other:internalname=\"name_option_group_group_item_validation_is_symbol\"              desc=\"Symbols validation - Y: Can be input N: Can not be input.\"/> ");
    builder.Append("    <attr name=\"IsDoubleByte\"                 xs:type=\"string\"     other:internalname=\"name_option_group_group_item_validation_is_double_byte\"         desc=\"Double byte character validation - Y: Can be input N: Can not be input.\"/> ");
    builder.Append("    <attr name=\"RowMaxlength\"                 xs:type=\"integer\"    other:internalname=\"name_option_group_group_item_input_size_setting_row_maxlength\"  desc=\"Number of characters per line.\"/> ");
    builder.Append("    <attr name=\"MaxRow\"                       xs:type=\"integer\"    other:internalname=\"name_option_group_group_item_input_size_setting_maxrow\"         desc=\"Number of lines.\"/> ");
    builder.Append("    <attr name=\"MaxLength\"                    xs:type=\"integer\"    other:internalname=\"name_option_group_group_item_input_size_setting_maxlength\"      desc=\"Maximum number of characters.\"/> ");
    builder.Append("  </mirorel:info>  ");
    builder.Append("  <mirorel:set attr=\"isSubtable\" value=\"true\"/>");
    builder.Append("  <mirorel:set attr=\"repeatelementxpath\" value=\"result_data/product_list/product\"/>");
    // The single sub-repeat path goes to name_option_group/group_item/. The item internal names
    // begin with name_option_group_group_item_ to match that path.
    builder.Append("  <mirorel:set attr=\"subrepeatelement\" value=\"result_data/product_list/product/name_option_group/group_item/\"/>");
    builder.Append("  <!-- Operation definitions -->");
    builder.Append("  <mirorel:script method=\"GET\">");
    builder.Append("    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("</mirorel:script>");

    scripts.Put("PRODUCTNAMEOPTIONGROUPS.RSD", builder.ToString());
    builder = new System.Text.StringBuilder();
    builder.Append("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">");
    builder.Append("  <mirorel:info title=\"ProductOptionGroupItems\" description=\"Returns data related to option groups and their items.\">");
    builder.Append("    <!-- Column definitions -->");
    builder.Append("    <attr name=\"BrandCode\"      key=\"true\"  xs:type=\"string\"     other:internalname=\"brand_code\"                   reference=\"Products.BrandCode\"   other:filterable=\"true\"   desc=\"System product code.\"/>");
    builder.Append("    <attr name=\"GroupCode\"                  xs:type=\"string\"     other:internalname=\"option_group_group_code\"                   desc=\"Group code.\"/>");
    builder.Append("    <attr name=\"GroupName\"                  xs:type=\"string\"     other:internalname=\"option_group_group_name\"                   desc=\"Group name.\"/>");
    builder.Append("    <attr name=\"OptionId\"       key=\"true\"  xs:type=\"integer\"    other:internalname=\"option_group_group_item_option_id\"         desc=\"Option ID.\"/>");
    builder.Append("    <attr name=\"OptionName\"                 xs:type=\"string\"     other:internalname=\"option_group_group_item_option_name\"       desc=\"Option name.\"/>");
    builder.Append("    <attr name=\"IsRequired\"                 xs:type=\"string\"     other:internalname=\"option_group_group_item_is_required\"       desc=\"Indicates if the option is required - Y: Required input N: Optional input.\"/>");
    builder.Append("    <attr name=\"ItemId\"         key=\"true\"  xs:type=\"integer\"    other:internalname=\"option_group_group_item_item_item_id\"      desc=\"Item ID.\"/>");
    builder.Append("    <attr name=\"ItemName\"                   xs:type=\"string\"     other:internalname=\"option_group_group_item_item_item_name\"    desc=\"Item name.\"/>");
    builder.Append("    <attr name=\"PriceType\"                  xs:type=\"integer\"    other:internalname=\"option_group_group_item_item_price_type\"   desc=\"Item price type - 0: Designate by amount 1: Specify at rate according to selling price.\"/> ");
    builder.Append("    <attr name=\"ItemPrice\"                  xs:type=\"integer\"    other:internalname=\"option_group_group_item_item_price\"        desc=\"Item price.\"/> ");
    builder.Append("    <attr name=\"Default\"                    xs:type=\"string\"     other:internalname=\"option_group_group_item_item_default\"      desc=\"Indicator if item is initial selection - Y: Selected in initial display N: Not selected in initial display.\"/> ");
    builder.Append("  </mirorel:info>  ");
    builder.Append("  <mirorel:set attr=\"isSubtable\" value=\"true\"/>");
    builder.Append("  <mirorel:set attr=\"repeatelementxpath\" value=\"result_data/product_list/product\"/>");
    // This script descends three elements below the product: option_group, then group_item, then
    // item. The item internal names end with item_item_*. The key is BrandCode together with
    // OptionId and ItemId.
    builder.Append("  <mirorel:set attr=\"subrepeatelement\" value=\"result_data/product_list/product/option_group/group_item/item/\"/>");
    builder.Append("  <!-- Operation definitions -->");
    builder.Append("  <mirorel:script method=\"GET\">");
    builder.Append("    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("</mirorel:script>");

    scripts.Put("PRODUCTOPTIONGROUPITEMS.RSD", builder.ToString());
    // This literal defines two numbered sub-repeat paths that are siblings, option_name1_items and
    // option_name2_items, rather than a parent-child chain. Its columns after BrandCode have no
    // internal names. OptionNumber describes which of the two option lists a row came from.
    scripts.Put("PRODUCTOPTIONITEMS.RSD", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"ProductOptionItems\" description=\"Returns data related to item selection options for product.\">    <!-- Column definitions -->    <attr name=\"BrandCode\"         key=\"true\"  xs:type=\"string\"   other:internalname=\"brand_code\"  reference=\"Products.BrandCode\"    other:filterable=\"true\"   desc=\"System product code.\"/>    <attr name=\"OptionNumber\"                  xs:type=\"string\"   desc=\"Option item number (Option item 1 or 2).\"/>    <attr name=\"ItemId\"            key=\"true\"  xs:type=\"integer\"  desc=\"Selection item ID.\"/>    <attr name=\"ItemName\"                      xs:type=\"string\"   desc=\"Selection item name.\"/>    <attr name=\"Default\"                       xs:type=\"string\"   desc=\"Indicator if option item is initial selection - Y: Selected in initial display N: Not selected in initial display.\"/>  </mirorel:info>    <mirorel:set attr=\"isSubtable\" value=\"true\"/>  <mirorel:set attr=\"repeatelementxpath\" value=\"result_data/product_list/product\"/>  <mirorel:set attr=\"subrepeatelement#1\" value=\"result_data/product_list/product/option/option_name1_items/item/\"/>  <mirorel:set attr=\"subrepeatelement#2\" value=\"result_data/product_list/product/option/option_name2_items/item/\"/>  <!-- Operation definitions -->  <mirorel:script method=\"GET\">    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">      <mirorel:push item=\"toout\"/>    </mirorel:call>  </mirorel:script></mirorel:script>");
    builder = new System.Text.StringBuilder();
    builder.Append("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">");
    builder.Append("  <mirorel:info title=\"Products\" description=\"Returns information related to products.\">");
    builder.Append("    <!-- Column definitions -->");
    // This is the top-level product table. BrandCode is its only key column, and every product
    // child script references it. UbrandCode is filterable as well.
    builder.Append("    <attr name=\"BrandCode\"         key=\"true\"            xs:type=\"string\"      other:internalname=\"brand_code\"                                other:filterable=\"true\"         desc=\"System product code.\"/>");
    builder.Append("    <attr name=\"UbrandCode\"                              xs:type=\"string\"      other:internalname=\"ubrand_code\"                               other:filterable=\"true\"         desc=\"Original product code.\"/>");
    // The other:orders pairs in this script are 0;1, 2;3, 4;5 and 6;7, spread over ProductName,
    // Price, CreatedDate and ModifiedDate. Each number from 0 to 7 is used once. The meaning of
    // the numbers is not given in this code.
    builder.Append("    <attr name=\"CreatedDate\"                             xs:type=\"datetime\"    other:internalname=\"created_date\"         other:orders=\"4;5\"                                   desc=\"Date and time information of product registration.\"/>");
    // ModifiedDate is typed datetime, but its dateformat is the eight-digit date pattern. Its
    // range filter is the parameter pair last_update_from;last_update_to.
    builder.Append("    <attr name=\"ModifiedDate\"                            xs:type=\"datetime\"    other:internalname=\"modified_date\"        other:orders=\"6;7\"   other:filterable=\"true\"         other:filters=\"=,<,<=,>,>=\"     other:rangefilters=\"last_update_from;last_update_to\"      other:dateformat=\"yyyyMMdd\"    desc=\"Date and time information of product last modification.\"/>");
    builder.Append("    <attr name=\"IsDisplayed\"                             xs:type=\"string\"      other:internalname=\"is_display\"                                desc=\"Product display availability - Y: Displayed N: Not displayed.\"/>");
    builder.Append("    <attr name=\"IsMemberOnly\"                            xs:type=\"string\"      other:internalname=\"is_member_only\"                            desc=\"Members only setting.Y: This is a member exclusive product N: Not a member exclusive product\"/>");
    builder.Append("    <attr name=\"DisplayableMemberGroups\"                 xs:type=\"string\"      other:internalname=\"displayable_member_groups\"                 desc=\"Displayable member group names. List seperated by pipeline.\"/>");
    builder.Append("    <attr name=\"BasicCategoryCode\"                       xs:type=\"string\"      other:internalname=\"basic_category_category_code\"              desc=\"Code of the lowest hierarchical node of the basic category.\"/>");
    builder.Append("    <attr name=\"BasicCategoryPath\"                       xs:type=\"string\"      other:internalname=\"basic_category_category_path\"              desc=\"Path of the lowest hierarchical node of the basic category.\"/>");
    builder.Append("    <attr name=\"ProductName\"                             xs:type=\"string\"      other:internalname=\"product_name\"         other:orders=\"0;1\"   desc=\"Product name.\"/>");
    builder.Append("    <attr name=\"Weight\"                                  xs:type=\"integer\"                                                                    desc=\"Product weight.\"/>");
    builder.Append("    <attr name=\"Price\"                                   xs:type=\"integer\"                                               other:orders=\"2;3\"   desc=\"Selling price.\"/>");
    builder.Append("    <attr name=\"ConsumptionTaxRate\"                      xs:type=\"integer\"     other:internalname=\"consumption_tax_rate\"                      desc=\"Sales tax rate.\"/>");
    builder.Append("    <attr name=\"GroupId\"                                 xs:type=\"integer\"     other:internalname=\"group_id\"                                  desc=\".\"/>");
    builder.Append("    <attr name=\"GroupName\"                               xs:type=\"integer\"     other:internalname=\"group_name\"                                desc=\".\"/>");
    builder.Append("    <attr name=\"Point\"                                   xs:type=\"string\"                                                                     desc=\"Product points.\"/>");
    builder.Append("    <attr name=\"PointType\"                               xs:type=\"integer\"     other:internalname=\"point_type\"                                desc=\"Point type - 0: Absolute value of point 1: Rate with respect to price.\"/>");
    builder.Append("    <attr name=\"FixedPrice\"                              xs:type=\"integer\"     other:internalname=\"fixed_price\"                               desc=\"List price.\"/>");
    builder.Append("    <attr name=\"PurchasePrice\"                           xs:type=\"integer\"     other:internalname=\"purchase_price\"                            desc=\"Purchase price.\"/>");
    builder.Append("    <attr name=\"JANcode\"                                 xs:type=\"string\"                                                                     desc=\"JAN code of the product.\"/>");
    builder.Append("    <attr name=\"Vendor\"                                  xs:type=\"string\"                                                                     desc=\"Product manufacturer.\"/>");
    builder.Append("    <attr name=\"Origin\"                                  xs:type=\"string\"                                                                     desc=\"Place of origin.\"/>");
    builder.Append("    <attr name=\"IsDisplayOrigin\"                         xs:type=\"integer\"     other:internalname=\"is_display_origin\"    values=\"0,1\"         desc=\"Place of origin display flag - 0: Show Origin 1: Do not.\"/>");
    builder.Append("    <attr name=\"Stock\"                                   xs:type=\"integer\"                                                                    desc=\"Product quantity.\"/>");
    builder.Append("    <attr name=\"IsDiplayStock\"                           xs:type=\"integer\"     other:internalname=\"is_diplay_stock\"      values=\"0,1\"         desc=\"Quantity display flag - 0: Do not display stock number 1: Display stock number.\"/>");
    builder.Append("    <attr name=\"MinimumQuantity\"                         xs:type=\"integer\"     other:internalname=\"minimum_quantity\"                          desc=\"Minimum order limit.\"/>");
    builder.Append("    <attr name=\"MaximumQuantity\"                         xs:type=\"integer\"     other:internalname=\"maximum_quantity\"                          desc=\"Maximum order limit.\"/>");
    builder.Append("    <attr name=\"Collections\"                             xs:type=\"integer\"                                                                    desc=\"Display position - 0: New item 1: Special item 2: Recommended 3: Category Recommended items.\"/>");
    builder.Append("    <attr name=\"IndividualShipping\"                      xs:type=\"integer\"     other:internalname=\"individual_shipping\"                       desc=\"Individual postage setting.\"/>");
    builder.Append("    <attr name=\"IsPublishDateFrom\"                       xs:type=\"integer\"     other:internalname=\"is_publish_date_from\" values=\"0,1\"         desc=\"Posting date designation flag - 0: Do not set posting start date 1: Set posting start date.\"/>");
    builder.Append("    <attr name=\"PublishDateFrom\"                         xs:type=\"datetime\"        other:internalname=\"publish_date_from\"                         desc=\"Posting start date.\"/>");
    builder.Append("    <attr name=\"IsPublishDateTo\"                         xs:type=\"integer\"     other:internalname=\"is_publish_date_to\"   values=\"0,1\"         desc=\"Posting end date designation flag - 0: Do not set the posting end date 1: Set posting end date.\"/>");
    builder.Append("    <attr name=\"PublishDateTo\"                           xs:type=\"datetime\"        other:internalname=\"publish_date_to\"                           desc=\"Posting end date.\"/>");
    builder.Append("    <attr name=\"IsDiscountRate\"                          xs:type=\"integer\"     other:internalname=\"is_discount_rate\"                          desc=\"Discount use flag - 0: Enable discount 1: Disable discount.\"/>");
    builder.Append("    <attr name=\"DiscountRate\"                            xs:type=\"integer\"     other:internalname=\"discount_rate\"                             desc=\"Discount rate percentage.\"/>");
    builder.Append("    <attr name=\"DiscountTerm\"                            xs:type=\"string\"      other:internalname=\"discount_term\"                             desc=\"Discount period interval dates.\"/>");
    builder.Append("    <attr name=\"ItemGroup\"                               xs:type=\"string\"      other:internalname=\"item_group\"                                desc=\"Product group.\"/>");
    builder.Append("    <attr name=\"SearchKeyword\"                           xs:type=\"string\"      other:internalname=\"search_keyword\"                            desc=\"Product search term.\"/>");
    builder.Append("    <attr name=\"Note\"                                    xs:type=\"string\"                                                                     desc=\"Product specific display note.\"/>");
    builder.Append("    <attr name=\"OptionName1\"                             xs:type=\"string\"      other:internalname=\"option_option_name1\"                       desc=\"First name of the lowest product option.\"/>");
    builder.Append("    <attr name=\"OptionName2\"                             xs:type=\"string\"      other:internalname=\"option_option_name2\"                       desc=\"Second name of the lowest product option..\"/>");
    builder.Append("    <attr name=\"OptionGroupCode\"                         xs:type=\"string\"      other:internalname=\"option_group_group_code\"                   desc=\"Option group code of the lowest set product.\"/>");
    builder.Append("    <attr name=\"OptionGroupName\"                         xs:type=\"string\"      other:internalname=\"option_group_group_name\"                   desc=\"Option group name of the lowest set product.\"/>");
    builder.Append("    <attr name=\"NameOptionGroupId\"                       xs:type=\"string\"      other:internalname=\"name_option_group_group_id\"                desc=\"Insert name group ID of the lowest set name insertion group.\"/>");
    builder.Append("    <attr name=\"NameOptionGroupLabel\"                    xs:type=\"string\"      other:internalname=\"name_option_group_group_label\"             desc=\"Insert name group label of the lowest set name insertion group.\"/>");
    builder.Append("    <attr name=\"NameOptionGroupDescription\"              xs:type=\"string\"      other:internalname=\"name_option_group_group_description\"       desc=\"Insert name group description of the lowest set name insertion group..\"/>");
    builder.Append("    <attr name=\"ProductPageUrl\"                          xs:type=\"string\"      other:internalname=\"product_page_url\"                          desc=\"Product details page URL .\"/>");
    builder.Append("    <attr name=\"ZoomImageUrl\"                            xs:type=\"string\"      other:internalname=\"zoom_image_url\"                            desc=\"URL of enlarged image. Multiple product images are not displayed.\"/>");
    builder.Append("    <attr name=\"ImageUrl\"                                xs:type=\"string\"      other:internalname=\"image_url\"                                 desc=\"Regular image URL. Multiple product images are not displayed.\"/>");
    builder.Append("    <attr name=\"ThumbnailImageUrl\"                       xs:type=\"string\"      other:internalname=\"thumbnail_image_url\"                       desc=\"URL of thumbnail image .\"/>");
    builder.Append("    <attr name=\"MobileImageUrl\"                          xs:type=\"string\"      other:internalname=\"mobile_image_url\"                          desc=\"Mobile image URL.\"/>");
    builder.Append("    <attr name=\"SubImage1Url\"                            xs:type=\"string\"      other:internalname=\"sub_image1_url\"                            desc=\"URL of additional product image 1.\"/>");
    builder.Append("    <attr name=\"IsDisplayMobileSubImage1\"                xs:type=\"integer\"     other:internalname=\"is_display_mobile_sub_image1\"              desc=\"Additional product image mobile display - 0: Display additional product image 1 on mobile, 1: Do not display.\"/>");
    builder.Append("    <attr name=\"SubImage1Content\"                        xs:type=\"string\"      other:internalname=\"sub_image1_content\"                        desc=\"Product image 1 description.\"/>");
    builder.Append("    <attr name=\"SubImage2Url\"                            xs:type=\"string\"      other:internalname=\"sub_image2_url\"                            desc=\"URL of additional product image 2.\"/>");
    builder.Append("    <attr name=\"IsDisplayMobileSubImage2\"                xs:type=\"integer\"     other:internalname=\"is_display_mobile_sub_image2\"              desc=\"Additional product image mobile display - 0: Display additional product image 2 on mobile, 1: Do not display..\"/>");
    builder.Append("    <attr name=\"SubImage2Content\"                        xs:type=\"string\"      other:internalname=\"sub_image2_content\"                        desc=\"Product image 2 description.\"/>");
    builder.Append("    <attr name=\"SubImage3Url\"                            xs:type=\"string\"      other:internalname=\"sub_image3_url\"                            desc=\"URL of additional product image 3.\"/>");
    builder.Append("    <attr name=\"IsDisplayMobileSubImage3\"                xs:type=\"integer\"     other:internalname=\"is_display_mobile_sub_image3\"              desc=\"Additional product image mobile display - 0: Display additional product image 3 on mobile, 1: Do not display..\"/>");
    builder.Append("    <attr name=\"SubImage3Content\"                        xs:type=\"string\"      other:internalname=\"sub_image3_content\"                        desc=\"Product image 3 description.\"/>");
    builder.Append("    <attr name=\"SubImageLayout\"                          xs:type=\"string\"      other:internalname=\"sub_image_layout\"                          desc=\"Layout specification - A/B/C/D.\"/>");
    builder.Append("    <attr name=\"MainContent\"                             xs:type=\"string\"      other:internalname=\"main_content\"                              desc=\"Main product description for PC.\"/>");
    builder.Append("    <attr name=\"MainContent2\"                            xs:type=\"string\"      other:internalname=\"main_content2\"                             desc=\"Additional description for PC.\"/>");
    builder.Append("    <attr name=\"MobileContent\"                           xs:type=\"string\"      other:internalname=\"mobile_content\"                            desc=\"Mobile item description.\"/>");
    builder.Append("    <attr name=\"SmartphoneContent1\"                      xs:type=\"string\"      other:internalname=\"smartphone_content1\"                       desc=\"First product description for smartphones.\"/>");
    builder.Append("    <attr name=\"SmartphoneContent2\"                      xs:type=\"string\"      other:internalname=\"smartphone_content2\"                       desc=\"Second product description for smartphones.\"/>");
    builder.Append("    <attr name=\"IsDisplayMobileContent\"                  xs:type=\"string\"      other:internalname=\"is_display_mobile_content\"                 desc=\"Mobile display of first description on smartphone product - Y: Display explanatory text N: Do not display explanatory text.\"/>");
    builder.Append("    <attr name=\"ProductListContent\"                      xs:type=\"string\"      other:internalname=\"product_list_content\"                      desc=\"Product description for product category.\"/>");
    builder.Append("    <attr name=\"IsDisplayProductListContent\"             xs:type=\"string\"      other:internalname=\"is_display_product_list_content\"           desc=\"Possibility to display product description for product category - Y: Display explanatory text N: Do not display explanatory text.\"/>");
    builder.Append("    <attr name=\"OrderPageNote\"                           xs:type=\"string\"      other:internalname=\"order_page_note\"                           desc=\"Settlement screen remarks .\"/>");
    builder.Append("    <attr name=\"IsRestockNotification\"                   xs:type=\"string\"      other:internalname=\"is_restock_notification\"                   desc=\"Stock notice - Y: Restocked Notification N: Not Receiving Notification.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingCondition\"                 xs:type=\"string\"      other:internalname=\"google_shopping_condition\"                 desc=\"Google shopping product status flag - New/Second hand/Refurbished.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingTitle\"                     xs:type=\"string\"      other:internalname=\"google_shopping_title\"                     desc=\"Google shopping product name.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingDescription\"               xs:type=\"string\"      other:internalname=\"google_shopping_description\"               desc=\"Google shopping product details.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingOptionLayoutType\"          xs:type=\"string\"      other:internalname=\"google_shopping_option_layout_type\"        desc=\"Google shopping product option display format.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingIsbnCode\"                  xs:type=\"string\"      other:internalname=\"google_shopping_isbn_code\"                 desc=\"Google shopping product ISBN code.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingBrand\"                     xs:type=\"string\"      other:internalname=\"google_shopping_brand\"                     desc=\"Google shopping product brand name.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingMnp\"                       xs:type=\"string\"      other:internalname=\"google_shopping_mnp\"                       desc=\"Google shopping product manufacturer model number.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingGoogleProductCategory\"     xs:type=\"string\"      other:internalname=\"google_shopping_google_product_category\"   desc=\"Google shopping product google category.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingGender\"                    xs:type=\"integer\"     other:internalname=\"google_shopping_gender\"                    desc=\"Google shopping product gender - 1: Male 2: Female 3: Unisex.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingAgeGroup\"                  xs:type=\"integer\"     other:internalname=\"google_shopping_age_group\"                 desc=\"Google shopping product age group - 1: Adult 2: Child.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingColor\"                     xs:type=\"string\"      other:internalname=\"google_shopping_color\"                     desc=\"Google shopping product color.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingSize\"                      xs:type=\"string\"      other:internalname=\"google_shopping_size\"                      desc=\"Google shopping product size.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingMaterial\"                  xs:type=\"string\"      other:internalname=\"google_shopping_material\"                  desc=\"Google shopping product material.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingPattern\"                   xs:type=\"string\"      other:internalname=\"google_shopping_pattern\"                   desc=\"Google shopping product pattern.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingItemGroupId\"               xs:type=\"string\"      other:internalname=\"google_shopping_item_group_id\"             desc=\"Google shopping product group ID.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingAdwordsGrouping\"           xs:type=\"string\"      other:internalname=\"google_shopping_adwords_grouping\"          desc=\"Google shopping product adwords group.\"/>");
    builder.Append("    <attr name=\"GoogleShoppingAdwordsLabels\"             xs:type=\"string\"      other:internalname=\"google_shopping_adwords_labels\"            desc=\"Google shopping product adwords label.\"/>");
    // The only input on the product table. It is filterable, and unlike the order Canceled inputs
    // it carries an other:internalname of its own.
    builder.Append("    <input name=\"CategoryCode\"                           xs:type=\"string\"      other:internalname=\"category_code\"   other:filterable=\"true\"   desc=\"Products in exactly matched categories are displayed as search results.\"/>");
    builder.Append("  </mirorel:info>  ");
    // Like Orders, this top-level table sets only a repeat path. It uses the relative form
    // result_data/product_list/product, which the product child scripts repeat as their top-level
    // path.
    builder.Append("  <mirorel:set attr=\"repeatelementxpath\" value=\"result_data/product_list/product\"/>");
    builder.Append("  <!-- Operation definitions -->");
    builder.Append("  <mirorel:script method=\"GET\">");
    builder.Append("    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">");
    builder.Append("      <mirorel:push item=\"toout\"/>");
    builder.Append("    </mirorel:call>");
    builder.Append("  </mirorel:script>");
    builder.Append("</mirorel:script>");

    scripts.Put("PRODUCTS.RSD", builder.ToString());
    // This product child script goes down to option/select_options/select_option/. Its OptionId
    // key is typed string, and its desc shows the id as two option ids joined by an underscore.
    scripts.Put("PRODUCTSELECTOPTIONS.RSD", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"ProductSelectOptions\" description=\"Returns data related to option selections.\">    <!-- Column definitions -->    <attr name=\"BrandCode\"     key=\"true\"  xs:type=\"string\"    other:internalname=\"brand_code\"             reference=\"Products.BrandCode\"      other:filterable=\"true\"   desc=\"System product code.\"/>    <attr name=\"OptionId\"      key=\"true\"  xs:type=\"string\"    other:internalname=\"option_select_options_select_option_option_id\"              desc=\"Option id. [Option 1 node option ID]_[Option 2 node option ID].\"/>    <attr name=\"OptionUbrandCode\"          xs:type=\"string\"    other:internalname=\"option_select_options_select_option_option_ubrand_code\"     desc=\"Option-specific code.\"/>    <attr name=\"OptionPrice\"               xs:type=\"integer\"   other:internalname=\"option_select_options_select_option_price\"                  desc=\"Option-specific price.\"/>    <attr name=\"OptionStock\"               xs:type=\"integer\"   other:internalname=\"option_select_options_select_option_stock\"                  desc=\"Option stock quantity.\"/>    <attr name=\"OptionJanCode\"             xs:type=\"string\"    other:internalname=\"option_select_options_select_option_jancode\"                desc=\"Option JAN code.\"/>   </mirorel:info>    <mirorel:set attr=\"isSubtable\" value=\"true\"/>  <mirorel:set attr=\"repeatelementxpath\" value=\"result_data/product_list/product\"/>  <mirorel:set attr=\"subrepeatelement\" value=\"result_data/product_list/product/option/select_options/select_option/\"/>  <!-- Operation definitions -->  <mirorel:script method=\"GET\">    <mirorel:call op=\"drabedexadoSelect\" out=\"toout\">      <mirorel:push item=\"toout\"/>    </mirorel:call>  </mirorel:script></mirorel:script>");
    // This is the smallest table script. Its info block is empty, and it has no method blocks. It
    // contains one top-level call to a connection-test operation whose toout result is pushed.
    scripts.Put("SYS_CONNECT.RSD", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\"><mirorel:info title=\"Sys_Connect\" description=\"This is a system table that allows you to test a connection.\"></mirorel:info><mirorel:call op=\"drabedexadoTestConnection\" out=\"toout\"><mirorel:push item=\"toout\"/></mirorel:call></mirorel:script>");
    // This is the first .MIROREL procedure script. Procedures declare input and output elements
    // instead of attr columns, and then they set named attributes before a single call to the
    // shared execute operation. Here operationName and cmd are set. DeliveryId is required but
    // also has a default of 0. DeliveryStatus is limited to the values 1, 2, 3 and 9.
    scripts.Put("DELIVERYSTATUSCHANGE.MIROREL", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"DeliveryStatusChange\"   description=\"Change the delivery status by specifying the order number.\">    <input name=\"OrderNumber\"              xs:type=\"string\"      required=\"true\"                      description=\"Order ID.\"/>     <input name=\"DeliveryId\"               xs:type=\"integer\"     required=\"true\"    default=\"0\"       description=\"If there is more than one delivery, specify the sequential number after 1 with half-width numerals.\"/>      <input name=\"DeliveryStatus\"           xs:type=\"string\"      required=\"true\"    values=\"1,2,3,9\"  description=\"Change the delivery status. 1: Delivery instruction completed 2: Preparation for delivery 3: Delivery completed 9: Return.\"/>      <input name=\"Carrier\"                  xs:type=\"string\"                                           description=\"Specify the shipping voucher with the shipping company code (refer to the next shipping company code).\"/>      <input name=\"DeliveryNumber\"           xs:type=\"string\"                                           description=\"Enter the delivery slip number.\"/>      <input name=\"CancelReason\"             xs:type=\"integer\"                                          description=\"Enter the reason for cancellation. The input value is added to the memo field of the management screen.\"/>      <output name=\"Status\"         desc=\"Stored procedure execution status.\"/>   </mirorel:info>    <mirorel:set attr=\"operationName\"         value=\"DeliveryStatusChange\" />  <mirorel:set attr=\"cmd\"      value=\"deliver\" />  <mirorel:call op=\"drabedexadoExecuteOperation\" out=\"toout\">      <mirorel:push item=\"toout\" />  </mirorel:call></mirorel:script>");
    // This procedure sets operationName but no cmd. It takes two required inputs and declares
    // Success as its output, instead of the Status output used by the status-change procedures.
    scripts.Put("MEMBERAUTHENTICATIONCONFIRM.MIROREL", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"MemberAuthenticationConfirm\"   description=\"It verifies whether the combination of the specified user's member ID and password is correct and returns the result.\">    <input name=\"MemberId\"              xs:type=\"string\"     required=\"true\"    description=\"Login ID of the shop member. If you allow login with e-mail address in shop settings, you can also specify the e-mail address.\"/>     <input name=\"MemberPassword\"        xs:type=\"string\"     required=\"true\"    description=\"Specify the shop member's password.\"/>     <output name=\"Success\"         desc=\"Stored procedure execution status.\"/>   </mirorel:info>    <mirorel:set attr=\"operationName\"         value=\"MemberAuthenticationConfirm\" />  <mirorel:call op=\"drabedexadoExecuteOperation\" out=\"toout\">      <mirorel:push item=\"toout\" />  </mirorel:call></mirorel:script>");
    // Same shape as DeliveryStatusChange, but cmd is status, only OrderNumber is required, and
    // DeliveryId defaults to 0.
    scripts.Put("ORDERSTATUSCHANGE.MIROREL", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"OrderStatusChange\"   description=\"Cancel the order by specifying the order number..\">    <input name=\"OrderNumber\"              xs:type=\"string\"      required=\"true\"    description=\"Order Number.\"/>     <input name=\"DeliveryId\"               xs:type=\"integer\"     default=\"0\"        description=\"If there is more than one delivery, specify the sequential number after 1 with half-width numerals.\"/>      <input name=\"CancelReason\"             xs:type=\"string\"                         description=\"Enter the reason for cancellation. The input value is added to the memo field of the management screen.\"/>      <output name=\"Status\"         desc=\"Stored procedure execution status.\"/>   </mirorel:info>    <mirorel:set attr=\"operationName\"         value=\"OrderStatusChange\" />  <mirorel:set attr=\"cmd\"      value=\"status\" />  <mirorel:call op=\"drabedexadoExecuteOperation\" out=\"toout\">      <mirorel:push item=\"toout\" />  </mirorel:call></mirorel:script>");
    // The four upload procedures in this table share the same input, the same output and the same
    // operationName. They differ only in destinationValue: 0 here, 3 for member group prices, 2
    // for options and 1 for products. That number is the only setting that distinguishes one
    // upload from another.
    scripts.Put("PRODUCTCATEGORYREGISTRATIONORMODIFICATION.MIROREL", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"ProductCategoryRegistrationOrModification\"   description=\"Uploads a file for category registration / modification.\">    <input name=\"FilePath\"             xs:type=\"string\"   required=\"true\"    description=\"A zip file or a CSV file path.\"/>    <output name=\"Response\"         desc=\"Stored procedure execution status.\"/>   </mirorel:info>    <mirorel:set attr=\"destinationValue\"      value=\"0\" />  <mirorel:set attr=\"operationName\"         value=\"ProductUploadOperations\" />  <mirorel:call op=\"drabedexadoExecuteOperation\" out=\"toout\">      <mirorel:push item=\"toout\" />  </mirorel:call></mirorel:script>");
    // This is the same upload procedure shape with destinationValue 3.
    scripts.Put("PRODUCTMEMBERGROUPPRICEREGISTRATIONORMODIFICATION.MIROREL", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"ProductMemberGroupPriceRegistrationOrModification\"   description=\"Uploads a file for price registration / modification by member group (contract of BtoB option is required).\">    <input name=\"FilePath\"             xs:type=\"string\"   required=\"true\"    description=\"A zip file or a CSV file path.\"/>    <output name=\"Response\"         desc=\"Stored procedure execution status.\"/>   </mirorel:info>    <mirorel:set attr=\"destinationValue\"      value=\"3\" />  <mirorel:set attr=\"operationName\"         value=\"ProductUploadOperations\" />  <mirorel:call op=\"drabedexadoExecuteOperation\" out=\"toout\">      <mirorel:push item=\"toout\" />  </mirorel:call></mirorel:script>");
    // This is the same upload procedure shape with destinationValue 2.
    scripts.Put("PRODUCTOPTIONREGISTRATIONORMODIFICATION.MIROREL", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"ProductOptionRegistrationOrModification\"   description=\"Uploads a file for option registration / modification.\">     <input name=\"FilePath\"             xs:type=\"string\"   required=\"true\"    description=\"A zip file or a CSV file path.\"/>    <output name=\"Response\"         desc=\"Stored procedure execution status.\"/>   </mirorel:info>    <mirorel:set attr=\"destinationValue\"      value=\"2\" />  <mirorel:set attr=\"operationName\"         value=\"ProductUploadOperations\" />  <mirorel:call op=\"drabedexadoExecuteOperation\" out=\"toout\">      <mirorel:push item=\"toout\" />  </mirorel:call></mirorel:script>");
    // This is the same upload procedure shape with destinationValue 1.
    scripts.Put("PRODUCTREGISTRATIONORMODIFICATION.MIROREL", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"ProductRegistrationOrModification\"   description=\"Uploads a file for product registration / modification.\">    <input name=\"FilePath\"             xs:type=\"string\"   required=\"true\"    description=\"A zip file or a CSV file path.\"/>    <output name=\"Response\"         desc=\"Stored procedure execution status.\"/>   </mirorel:info>    <mirorel:set attr=\"destinationValue\"      value=\"1\" />  <mirorel:set attr=\"operationName\"         value=\"ProductUploadOperations\" />  <mirorel:call op=\"drabedexadoExecuteOperation\" out=\"toout\">      <mirorel:push item=\"toout\" />  </mirorel:call></mirorel:script>");
    // This system procedure sets other:ishidden to true and has an empty description. Unlike the
    // other procedures, it ends in a push element that names an op, not in a call. CacheType is
    // limited to the six listed values.
    scripts.Put("SYS_CLEARMETADATACACHE.MIROREL", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"SYS_CLEARMETADATACACHE\" description=\"\" other:ishidden=\"true\">    <input name=\"CacheType\" desc=\"The cache type.\" values=\"All,Tables,Views,TableColumns,Procedures,ProcedureParameters\" />    <input name=\"Name\" desc=\"The table or procedure name.\"/>  </mirorel:info>  <mirorel:push op=\"coreClearMetadataCache\"/></mirorel:script>");
    // This has the same hidden-procedure shape as the cache-clearing script. Its three inputs are
    // written with a space before the equals sign in required ="true".
    scripts.Put("SYS_INSTALLTRIALLICENSE.MIROREL", "<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns/rsbscript/2\">  <mirorel:info title=\"SYS_INSTALLTRIALLICENSE\" description=\"\" other:ishidden=\"true\">    <input name=\"Name\"         required =\"true\"     desc=\"The user name.\"/>    <input name=\"Email\"        required =\"true\"     desc=\"The user email address.\"/>    <input name=\"FileLocation\" required =\"true\"     desc=\"The location to store the license file.\"/>  </mirorel:info>  <mirorel:push op=\"coreInstallLicense\"/></mirorel:script>");
  }

  /// <summary>
  /// Returns the script text stored under the given name in this instance's map, or null when the
  /// name is null, empty or not present. The name is upper-cased first, so "members.rsd" and
  /// "MEMBERS.RSD" both return the member script. On an instance made for an unknown shop every
  /// call returns null, because the map is empty.
  /// </summary>
  public string GetFile(string name) {
    string result = null;
    // Returning early keeps ToUpper from being called on a null reference. It also makes an empty
    // name give the same null result as a missing name.
    if (string.IsNullOrEmpty(name)) {
      return result;
    }
  // Upper-casing the key here matches the upper-case keys stored by the static constructor. Any
  // new script added there must use an upper-case name, or this lookup will never find it.
  string key = name.ToUpper();
    // The ContainsKey check comes before Get, so the method returns null for a missing key and
    // does not rely on how Get behaves for an absent entry.
    if (this.files.ContainsKey(key)) {
        result = this.files.Get(key);
    }
    return result;
  }

  /// <summary>
  /// A file counts as present exactly when GetFile returns non-null. HasFile therefore gives false
  /// for null or empty names, for unknown names and for any name on an empty registry.
  /// </summary>
  public bool HasFile(string name) {
    return GetFile(name) != null;
  }

  /// <summary>
  /// HasResource passes straight through to HasFile, so the two methods always give the same answer
  /// for the same name.
  /// </summary>
  public bool HasResource(string name) {
    return HasFile(name);
  }

  /// <summary>
  /// Copies every key of this instance's map into a new array. The names come out upper-cased
  /// exactly as they were stored, in the order the key iterator yields them. For the default shop
  /// the static constructor makes 25 Put calls with distinct names, 16 ending in .RSD and 9 ending
  /// in .MIROREL. For an unknown shop the count is zero and the result is an empty array.
  /// </summary>
  public string[] GetFileNames() {
    IReadable keys = this.files.GetKeys();
    // The array is sized from GetCount before iteration starts. The loop below fills one slot per
    // key the iterator yields, so the iterator must yield exactly that many keys.
    string[] names = new string[this.files.GetCount()];
    int index = 0;
    // The index advances once per key, and each key is cast to string because GetValueObject
    // returns an object.
    while (keys.HasValue()) {
      names[index++] = (string)keys.GetValueObject();
    }
    return names;
  }

  /// <summary>
  /// A shortcut for the one shop the static constructor fills. The mixed-case literal still
  /// matches, because ForShop upper-cases it just as the key was upper-cased when it was stored.
  /// </summary>
  public static ScriptRegistry ForDefaultShop() {
    return ForShop("DrabeDex");
  }

  /// <summary>
  /// Builds a new registry for the named shop. The name is upper-cased before the lookup, so any
  /// casing of a known shop name finds its map. An unknown name does not cause an error; it returns
  /// a registry whose empty map answers no to every file name.
  /// </summary>
  public static ScriptRegistry ForShop(string shop) {
    // ToUpper is called directly on shop, so a null shop throws NullReferenceException here,
    // unlike GetFile, which checks for null before upper-casing.
    string key = shop.ToUpper();
    // Each call makes its own instance. Two calls for the same shop return separate registry
    // objects that are each given the map stored for that shop.
    ScriptRegistry registry = new ScriptRegistry();
    // The map replaces the empty default only when the shop key exists. Otherwise the instance
    // keeps the empty map created by the field initializer.
    if (scriptsByShop.ContainsKey(key)) {
      registry.files = scriptsByShop.Get(key);
    }
    return registry;
  }

  /// <summary>
  /// Static, and unrelated to the script table: it does not read scriptsByShop or files. It wraps a
  /// new empty DataRecord in a MirorelItemView, marks the view writable, and returns it typed as
  /// DataRow2.
  /// </summary>
  public static DataRow2 CreateSession() {
    MirorelItemView item = new MirorelItemView(new DataRecord());
    // The view is marked writable before it is returned, so the caller receives it already in that
    // state and has no separate step to perform.
    item.SetWritable(true);
    return item;
  }
}
}
