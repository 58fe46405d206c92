/*
 * Keeps a fixed, process-wide table of barcode application identifiers. Each entry has a numeric
 * code, a description, a short title, an allowed data length range, an optional extra digit after
 * the code, and a flag saying whether a separator must follow its data. The static constructor
 * creates every entry once, exposes some of them through named static properties, indexes all of
 * them by code in All, and records the shortest and longest code length. All constructors are
 * private, so callers get identifiers only from All or the named properties. Equality, hashing and
 * ordering all go by the code string alone.
 */
using System;
using System.Collections.Generic;

namespace BraroLin.Barcode
{
	/// <summary>
	/// Two instances with the same AICode count as equal and sort together, whatever their other
	/// fields hold.
	/// </summary>
	public class AI : IEquatable<AI>, IComparable<AI>
	{
		/// <summary>
		/// Every entry built by the static constructor, keyed by its bare code such as "01" or
		/// "310", without any extra digit.
		/// </summary>
		public static Dictionary<string, AI> All { get; private set; }
		/// <summary>
		/// Orders by code and allows nulls, so it suits sorted collections that may hold null.
		/// </summary>
		public static IComparer<AI> Comparer { get; private set; }

		/// <summary>
		/// Named shortcuts to selected entries of All; each is the same instance that All holds
		/// under its code.
		/// </summary>
		public static AI Gtin { get; private set; }
		public static AI Content { get; private set; }
		public static AI SerialNumber { get; private set; }
		public static AI CustomerPartNumber { get; private set; }

		public static AI Price { get; private set; }
		public static AI NetWeightKg { get; private set; }
		public static AI GrossWeightKg { get; private set; }
		public static AI LengthM { get; private set; }
		public static AI WidthM { get; private set; }
		public static AI HeightM { get; private set; }
		public static AI AreaM2 { get; private set; }
		public static AI NetVolumeL { get; private set; }
		public static AI NetVolumeM3 { get; private set; }
		public static AI KgPerM2 { get; private set; }
		public static AI NetWeightLb { get; private set; }
		public static AI GrossWeightLb { get; private set; }
		public static AI LengthI { get; private set; }
		public static AI LengthF { get; private set; }
		public static AI LengthY { get; private set; }
		public static AI WidthI { get; private set; }
		public static AI WidthF { get; private set; }
		public static AI WidthY { get; private set; }
		public static AI HeightI { get; private set; }
		public static AI HeightF { get; private set; }
		public static AI HeightY { get; private set; }
		public static AI AreaI2 { get; private set; }
		public static AI AreaF2 { get; private set; }
		public static AI AreaY2 { get; private set; }
		public static AI NetWeightT { get; private set; }
		public static AI NetVolumeOz { get; private set; }
		public static AI NetVolumeQ { get; private set; }
		public static AI NetVolumeG { get; private set; }
		public static AI VolumeI3 { get; private set; }
		public static AI VolumeF3 { get; private set; }
		public static AI VolumeY3 { get; private set; }
		public static AI LengthLogM { get; private set; }
		public static AI WidthLogM { get; private set; }
		public static AI HeightLogM { get; private set; }
		public static AI AreaLogM2 { get; private set; }
		public static AI VolumeLogL { get; private set; }
		public static AI VolumeLogM3 { get; private set; }
		public static AI LengthLogI { get; private set; }
		public static AI LengthLogF { get; private set; }
		public static AI LengthLogY { get; private set; }
		public static AI WidthLogI { get; private set; }
		public static AI WidthLogF { get; private set; }
		public static AI WidthLogY { get; private set; }
		public static AI HeightLogI { get; private set; }
		public static AI HeightLogF { get; private set; }
		public static AI HeightLogY { get; private set; }
		public static AI AreaLogI2 { get; private set; }
		public static AI AreaLogF2 { get; private set; }
		public static AI AreaLogY2 { get; private set; }
		public static AI VolumeLogI3 { get; private set; }
		public static AI VolumeLogF3 { get; private set; }
		public static AI VolumeLogY3 { get; private set; }
		public static AI VolumeLogQ { get; private set; }
		public static AI VolumeLogG { get; private set; }
		public static AI VarCount { get; private set; }
		public static AI Count { get; private set; }
		public static AI Amount1 { get; private set; }
		public static AI Amount2 { get; private set; }

		/// <summary>
		/// Bounds on the bare code length across the table, ignoring any extra digit; with the
		/// entries below they come out as 2 ("00") and 4 ("7001").
		/// </summary>
		internal static int MinAICodeLength { get; private set; }
		internal static int MaxAICodeLength { get; private set; }

		/// <summary>
		/// The bare identifier digits; a Point or Serial entry's extra digit is not part of it.
		/// </summary>
		public string AICode { get; private set; }
		public string Description { get; private set; }
		public string Title { get; private set; }

		/// <summary>
		/// Whether one more digit follows the code; AICodeLength adds one for Point and for Serial.
		/// </summary>
		public ExtraDigitType ExtraDigit { get; private set; }
		/// <summary>
		/// Allowed data length range; for fixed-length entries both bounds are equal, and a minimum
		/// of 0 lets the data be empty.
		/// </summary>
		public int MinDataLength { get; private set; }
		public int MaxDataLength { get; private set; }
		/// <summary>
		/// Total prefix length, AICode plus one if ExtraDigit is not None.
		/// </summary>
		public int AICodeLength { get; private set; }
		/// <summary>
		/// Derived from min != max unless a constructor passes it explicitly, so some fixed-length
		/// entries still set it.
		/// </summary>
		public bool SeparatorRequired { get; private set; }

		/// <summary>
		/// Built once in the constructor and returned by ToString.
		/// </summary>
		private string _text;

		/// <summary>
		/// Runs once before first use of the class. It fills the named properties through
		/// assignment expressions inside Add, then builds All and the length bounds from the
		/// finished list.
		/// </summary>
		static AI()
		{
			// Assigned first, so it is set even before any entry exists.
			Comparer = new DefaultComparer();

			// A list keeps the declaration order, which the i == 0 seeding of the length bounds
			// below relies on.
			var aiList = new List<AI>();
			// Entries not stored in a named property can be reached only through All, e.g.
			// All["00"].
			aiList.Add(new AI("00", @"Serial Shipping Container Code (SSCC)", "SSCC", 18));
			aiList.Add(Gtin = new AI("01", "Global Trade Item Number (GTIN)", "GTIN", 14));
			aiList.Add(Content = new AI("02", "GTIN of contained trade items", "CONTENT", 14));
			aiList.Add(new AI("03", "Reserved", "", 14));
			aiList.Add(new AI("04", "Reserved", "", 16));
			// Two ints select the min/max constructor, so this accepts 0 to 20 characters; min !=
			// max makes SeparatorRequired true.
			aiList.Add(new AI("10", "Batch or lot number", "BATCH/LOT", 0, 20));
			aiList.Add(new AI("11", "Production date (YYMMDD)", "PROD DATE", 6));
			aiList.Add(new AI("12", "Due date (YYMMDD)", "DUE DATE", 6));
			aiList.Add(new AI("13", "Packaging date (YYMMDD)", "PACK DATE", 6));
			aiList.Add(new AI("14", "Reserved", "", 6));
			aiList.Add(new AI("15", "Best before date (YYMMDD)", "BEST BEFORE", 6));
			aiList.Add(new AI("16", "Sell by date (YYMMDD)", "SELL BY", 6));
			aiList.Add(new AI("17", "Expiration date (YYMMDD)", "EXPIRY", 6));
			aiList.Add(new AI("18", "Reserved", "", 6));
			aiList.Add(new AI("19", "Reserved", "", 6));
			aiList.Add(new AI("20", "Internal product variant", "VARIANT", 2));
			aiList.Add(SerialNumber = new AI("21", "Serial number", "SERIAL", 0, 20));
			aiList.Add(new AI("22", "Consumer product variant", "CPV", 0, 20));
			aiList.Add(new AI("240", "Additional product identification assigned by the manufacturer", "ADDITIONAL ID", 0, 30));
			aiList.Add(CustomerPartNumber = new AI("241", "Customer part number", "CUST. PART NO.", 0, 30));
			aiList.Add(new AI("242", "Made-to-Order variation number", "MTO VARIANT", 0, 6));
			aiList.Add(new AI("243", "Packaging component number", "PCN", 0, 20));
			aiList.Add(new AI("250", "Secondary serial number", "SECONDARY SERIAL", 0, 30));
			aiList.Add(new AI("251", "Reference to source entity", "REF. TO SOURCE", 0, 30));
			// Variable length with a nonzero minimum: 13 to 30 characters, and a separator is
			// required.
			aiList.Add(new AI("253", "Global Document Type Identifier (GDTI)", "GDTI", 13, 30));
			aiList.Add(new AI("254", "GLN extension component", "GLN EXTENSION COMPONENT", 0, 20));
			aiList.Add(new AI("255", "Global Coupon Number (GCN)", "GCN", 13, 25));
			aiList.Add(VarCount = new AI("30", "Variable count of items (variable measure trade item)", "VAR. COUNT", 0, 8));
			// Fixed length with Point goes through the (fixedLength, extraDigit) overload. Min and
			// max are both 6, so SeparatorRequired is false, and AICodeLength is 3 + 1 = 4.
			aiList.Add(NetWeightKg = new AI("310", "Net weight, kilograms (variable measure trade item)", "NET WEIGHT (kg)", 6, ExtraDigitType.Point));
			aiList.Add(LengthM = new AI("311", "Length or first dimension, metres (variable measure trade item)", "LENGTH (m)", 6, ExtraDigitType.Point));
			aiList.Add(WidthM = new AI("312", "Width, diameter, or second dimension, metres (variable measure trade item)", "WIDTH (m)", 6, ExtraDigitType.Point));
			aiList.Add(HeightM = new AI("313", "Depth, thickness, height, or third dimension, metres (variable measure trade item)", "HEIGHT (m)", 6, ExtraDigitType.Point));
			aiList.Add(AreaM2 = new AI("314", "Area, square metres (variable measure trade item)", "AREA (m2)", 6, ExtraDigitType.Point));
			aiList.Add(NetVolumeL = new AI("315", "Net volume, litres (variable measure trade item)", "NET VOLUME (l)", 6, ExtraDigitType.Point));
			aiList.Add(NetVolumeM3 = new AI("316", "Net volume, cubic metres (variable measure trade item)", "NET VOLUME (m3)", 6, ExtraDigitType.Point));
			aiList.Add(NetWeightLb = new AI("320", "Net weight, pounds (variable measure trade item)", "NET WEIGHT (lb)", 6, ExtraDigitType.Point));
			aiList.Add(LengthI = new AI("321", "Length or first dimension, inches (variable measure trade item)", "LENGTH (i)", 6, ExtraDigitType.Point));
			aiList.Add(LengthF = new AI("322", "Length or first dimension, feet (variable measure trade item)", "LENGTH (f)", 6, ExtraDigitType.Point));
			aiList.Add(LengthY = new AI("323", "Length or first dimension, yards (variable measure trade item)", "LENGTH (y)", 6, ExtraDigitType.Point));
			aiList.Add(WidthI = new AI("324", "Width, diameter, or second dimension, inches (variable measure trade item)", "WIDTH (i)", 6, ExtraDigitType.Point));
			aiList.Add(WidthF = new AI("325", "Width, diameter, or second dimension, feet (variable measure trade item)", "WIDTH (f)", 6, ExtraDigitType.Point));
			aiList.Add(WidthY = new AI("326", "Width, diameter, or second dimension, yards (variable measure trade item)", "WIDTH (y)", 6, ExtraDigitType.Point));
			aiList.Add(HeightI = new AI("327", "Depth, thickness, height, or third dimension, inches (variable measure trade item)", "HEIGHT (i)", 6, ExtraDigitType.Point));
			aiList.Add(HeightF = new AI("328", "Depth, thickness, height, or third dimension, feet (variable measure trade item)", "HEIGHT (f)", 6, ExtraDigitType.Point));
			aiList.Add(HeightY = new AI("329", "Depth, thickness, height, or third dimension, yards (variable measure trade item)", "HEIGHT (y)", 6, ExtraDigitType.Point));
			aiList.Add(GrossWeightKg = new AI("330", "Logistic weight, kilograms", "GROSS WEIGHT (kg)", 6, ExtraDigitType.Point));
			aiList.Add(LengthLogM = new AI("331", "Length or first dimension, metres", "LENGTH (m), log", 6, ExtraDigitType.Point));
			aiList.Add(WidthLogM = new AI("332", "Width, diameter, or second dimension, metres", "WIDTH (m), log", 6, ExtraDigitType.Point));
			aiList.Add(HeightLogM = new AI("333", "Depth, thickness, height, or third dimension, metres", "HEIGHT (m), log", 6, ExtraDigitType.Point));
			aiList.Add(AreaLogM2 = new AI("334", "Area, square metres", "AREA (m2), log", 6, ExtraDigitType.Point));
			aiList.Add(VolumeLogL = new AI("335", "Logistic volume, litres", "VOLUME (l), log", 6, ExtraDigitType.Point));
			aiList.Add(VolumeLogM3 = new AI("336", "Logistic volume, cubic metres", "VOLUME (m3), log", 6, ExtraDigitType.Point));
			aiList.Add(KgPerM2 = new AI("337", "Kilograms per square metre", "KG PER m2", 6, ExtraDigitType.Point));
			aiList.Add(GrossWeightLb = new AI("340", "Logistic weight, pounds", "GROSS WEIGHT (lb)", 6, ExtraDigitType.Point));
			aiList.Add(LengthLogI = new AI("341", "Length or first dimension, inches", "LENGTH (i), log", 6, ExtraDigitType.Point));
			aiList.Add(LengthLogF = new AI("342", "Length or first dimension, feet", "LENGTH (f), log", 6, ExtraDigitType.Point));
			aiList.Add(LengthLogY = new AI("343", "Length or first dimension, yards", "LENGTH (y), log", 6, ExtraDigitType.Point));
			aiList.Add(WidthLogI = new AI("344", "Width, diameter, or second dimension, inches", "WIDTH (i), log", 6, ExtraDigitType.Point));
			aiList.Add(WidthLogF = new AI("345", "Width, diameter, or second dimension, feet", "WIDTH (f), log", 6, ExtraDigitType.Point));
			aiList.Add(WidthLogY = new AI("346", "Width, diameter, or second dimension, yard", "WIDTH (y), log", 6, ExtraDigitType.Point));
			aiList.Add(HeightLogI = new AI("347", "Depth, thickness, height, or third dimension, inches", "HEIGHT (i), log", 6, ExtraDigitType.Point));
			aiList.Add(HeightLogF = new AI("348", "Depth, thickness, height, or third dimension, feet", "HEIGHT (f), log", 6, ExtraDigitType.Point));
			aiList.Add(HeightLogY = new AI("349", "Depth, thickness, height, or third dimension, yards", "HEIGHT (y), log", 6, ExtraDigitType.Point));
			aiList.Add(AreaI2 = new AI("350", "Area, square inches (variable measure trade item)", "AREA (i2)", 6, ExtraDigitType.Point));
			aiList.Add(AreaF2 = new AI("351", "Area, square feet (variable measure trade item)", "AREA (f2)", 6, ExtraDigitType.Point));
			aiList.Add(AreaY2 = new AI("352", "Area, square yards (variable measure trade item)", "AREA (y2)", 6, ExtraDigitType.Point));
			aiList.Add(AreaLogI2 = new AI("353", "Area, square inches", "AREA (i2), log", 6, ExtraDigitType.Point));
			aiList.Add(AreaLogF2 = new AI("354", "Area, square feet", "AREA (f2), log", 6, ExtraDigitType.Point));
			aiList.Add(AreaLogY2 = new AI("355", "Area, square yards", "AREA (y2), log", 6, ExtraDigitType.Point));
			aiList.Add(NetWeightT = new AI("356", "Net weight, troy ounces (variable measure trade item)", "NET WEIGHT (t)", 6, ExtraDigitType.Point));
			aiList.Add(NetVolumeOz = new AI("357", "Net weight (or volume), ounces (variable measure trade item)", "NET VOLUME (oz)", 6, ExtraDigitType.Point));
			aiList.Add(NetVolumeQ = new AI("360", "Net volume, quarts (variable measure trade item)", "NET VOLUME (q)", 6, ExtraDigitType.Point));
			aiList.Add(NetVolumeG = new AI("361", "Net volume, gallons U.S. (variable measure trade item)", "NET VOLUME (g)", 6, ExtraDigitType.Point));
			aiList.Add(VolumeLogQ = new AI("362", "Logistic volume, quarts", "VOLUME (q), log", 6, ExtraDigitType.Point));
			aiList.Add(VolumeLogG = new AI("363", "Logistic volume, gallons U.S.", "VOLUME (g), log", 6, ExtraDigitType.Point));
			aiList.Add(VolumeI3 = new AI("364", "Net volume, cubic inches (variable measure trade item)", "VOLUME (i3)", 6, ExtraDigitType.Point));
			aiList.Add(VolumeF3 = new AI("365", "Net volume, cubic feet (variable measure trade item)", "VOLUME (f3)", 6, ExtraDigitType.Point));
			aiList.Add(VolumeY3 = new AI("366", "Net volume, cubic yards (variable measure trade item)", "VOLUME (y3)", 6, ExtraDigitType.Point));
			aiList.Add(VolumeLogI3 = new AI("367", "Logistic volume, cubic inches", "VOLUME (i3), log", 6, ExtraDigitType.Point));
			aiList.Add(VolumeLogF3 = new AI("368", "Logistic volume, cubic feet", "VOLUME (f3), log", 6, ExtraDigitType.Point));
			aiList.Add(VolumeLogY3 = new AI("369", "Logistic volume, cubic yards", "VOLUME (y3), log", 6, ExtraDigitType.Point));
			aiList.Add(Count = new AI("37", "Count of trade items or trade item pieces contained in a logistic unit", "COUNT", 0, 8));
			// Point with a range of 0 to 15: the separator is required because the bounds differ,
			// and AICodeLength is 4.
			aiList.Add(Amount1 = new AI("390", "Applicable amount payable or Coupon value, local currency", "AMOUNT", 0, 15, ExtraDigitType.Point));
			aiList.Add(Amount2 = new AI("391", "Applicable amount payable with ISO currency code", "AMOUNT", 3, 18, ExtraDigitType.Point));
			aiList.Add(Price = new AI("392", "Applicable amount payable, single monetary area (variable measure trade item)", "PRICE", 0, 15, ExtraDigitType.Point));
			aiList.Add(new AI("393", "Applicable amount payable with ISO currency code (variable measure trade item)", "PRICE", 3, 18, ExtraDigitType.Point));
			// The lengths are fixed at 4, but the trailing true sets SeparatorRequired directly
			// instead of deriving it from the bounds.
			aiList.Add(new AI("394", "Percentage discount of a coupon", "PRCNT OFF", 4, 4, ExtraDigitType.Point, true));
			aiList.Add(new AI("400", "Customer's purchase order number", "ORDER NUMBER", 0, 30));
			aiList.Add(new AI("401", "Global Identification Number for Consignment (GINC)", "GINC", 0, 30));
			// Fixed at 17 characters, yet the bool overload marks it as needing a separator, with
			// no extra digit.
			aiList.Add(new AI("402", "Global Shipment Identification Number (GSIN)", "GSIN", 17, true));
			aiList.Add(new AI("403", "Routing code", "ROUTE", 0, 30));
			aiList.Add(new AI("410", "Ship to - Deliver to Global Location Number", "SHIP TO LOC", 13));
			aiList.Add(new AI("411", "Bill to - Invoice to Global Location Number", "BILL TO", 13));
			aiList.Add(new AI("412", "Purchased from Global Location Number", "PURCHASE FROM", 13));
			aiList.Add(new AI("413", "Ship for - Deliver for - Forward to Global Location Number", "SHIP FOR LOC", 13));
			aiList.Add(new AI("414", "Identification of a physical location - Global Location Number", "LOC No", 13));
			aiList.Add(new AI("415", "Global Location Number of the invoicing party", "PAY TO", 13));
			aiList.Add(new AI("416", "GLN of the production or service location", "PROD/SERV LOC", 13));
			aiList.Add(new AI("420", "Ship to - Deliver to postal code within a single postal authority", "SHIP TO POST", 0, 20));
			aiList.Add(new AI("421", "Ship to - Deliver to postal code with ISO country code", "SHIP TO POST", 3, 12));
			aiList.Add(new AI("422", "Country of origin of a trade item", "ORIGIN", 3, true));
			aiList.Add(new AI("423", "Country of initial processing", "COUNTRY - INITIAL PROCESS.", 3, 15));
			aiList.Add(new AI("424", "Country of processing", "COUNTRY - PROCESS.", 3, true));
			aiList.Add(new AI("425", "Country of disassembly", "COUNTRY - DISASSEMBLY", 3, 15));
			aiList.Add(new AI("426", "Country covering full process chain", "COUNTRY – FULL PROCESS", 3, true));
			aiList.Add(new AI("427", "Country subdivision of origin", "ORIGIN SUBDIVISION", 0, 3));
			aiList.Add(new AI("7001", "NATO Stock Number (NSN)", "NSN", 13, true));
			aiList.Add(new AI("7002", "UN/ECE meat carcasses and cuts classification", "MEAT CUT", 0, 30));
			aiList.Add(new AI("7003", "Expiration date and time", "EXPIRY TIME", 10, true));
			aiList.Add(new AI("7004", "Active potency", "ACTIVE POTENCY", 0, 4));
			aiList.Add(new AI("7005", "Catch area", "CATCH AREA", 0, 12));
			aiList.Add(new AI("7006", "First freeze date", "FIRST FREEZE DATE", 6, true));
			aiList.Add(new AI("7007", "Harvest date", "HARVEST DATE", 6, 12));
			aiList.Add(new AI("7008", "Species for fishery purposes", "AQUATIC SPECIES", 0, 3));
			aiList.Add(new AI("7009", "Fishing gear type", "FISHING GEAR TYPE", 0, 10));
			aiList.Add(new AI("7010", "Production method", "PROD METHOD", 0, 2));
			aiList.Add(new AI("7020", "Refurbishment lot ID", "REFURB LOT", 0, 20));
			aiList.Add(new AI("7021", "Functional status", "FUNC STAT", 0, 20));
			aiList.Add(new AI("7022", "Revision status", "REV STAT", 0, 20));
			aiList.Add(new AI("7023", "Global Individual Asset Identifier (GIAI) of an assembly", "GIAI – ASSEMBLY", 0, 30));
			// Serial adds one digit to the prefix (AICodeLength 4), and data is 3 to 30 characters
			// with a separator.
			aiList.Add(new AI("703", "Number of processor with ISO Country Code", "PROCESSOR", 3, 30, ExtraDigitType.Serial));
			aiList.Add(new AI("710", "National Healthcare Reimbursement Number (NHRN) – Germany PZN", "NHRN PZN", 0, 20));
			aiList.Add(new AI("711", "National Healthcare Reimbursement Number (NHRN) – France CIP", "NHRN CIP", 0, 20));
			aiList.Add(new AI("712", "National Healthcare Reimbursement Number (NHRN) – Spain CN", "NHRN CN", 0, 20));
			aiList.Add(new AI("713", "National Healthcare Reimbursement Number (NHRN) – Brasil DRN", "NHRN DRN", 0, 20));
			aiList.Add(new AI("714", "National Healthcare Reimbursement Number (NHRN) – Portugal AIM", "NHRN AIM", 0, 20));
			aiList.Add(new AI("723", "Certification reference", "CERT", 2, 30, ExtraDigitType.Serial));
			aiList.Add(new AI("8001", "Roll products (width, length, core diameter, direction, splices)", "DIMENSIONS", 14, true));
			aiList.Add(new AI("8002", "Cellular mobile telephone identifier", "CMT No", 0, 20));
			aiList.Add(new AI("8003", "Global Returnable Asset Identifier (GRAI)", "GRAI", 14, 30));
			aiList.Add(new AI("8004", "Global Individual Asset Identifier (GIAI)", "GIAI", 0, 30));
			aiList.Add(new AI("8005", "Price per unit of measure", "PRICE PER UNIT", 6, true));
			aiList.Add(new AI("8006", "Identification of an individual trade item piece", "ITIP", 18, true));
			aiList.Add(new AI("8007", "International Bank Account Number (IBAN)", "IBAN", 0, 34));
			aiList.Add(new AI("8008", "Date and time of production", "PROD TIME", 8, 12));
			aiList.Add(new AI("8009", "Optically Readable Sensor Indicator", "OPTSEN", 0, 50));
			aiList.Add(new AI("8010", "Component/Part Identifier (CPID)", "CPID", 0, 30));
			aiList.Add(new AI("8011", "Component/Part Identifier serial number (CPID SERIAL)", "CPID SERIAL", 0, 12));
			aiList.Add(new AI("8012", "Software version", "VERSION", 0, 20));
			aiList.Add(new AI("8013", "Global Model Number (GMN)", "GMN", 0, 30));
			aiList.Add(new AI("8017", "Global Service Relation Number to identify the relationship between an organisation offering services and the provider of services", "GSRN - PROVIDER", 18, true));
			aiList.Add(new AI("8018", "Global Service Relation Number to identify the relationship between an organisation offering services and the recipient of services", "GSRN - RECIPIENT", 18, true));
			aiList.Add(new AI("8019", "Service Relation Instance Number (SRIN)", "SRIN", 0, 10));
			aiList.Add(new AI("8020", "Payment slip reference number", "REF No", 0, 25));
			aiList.Add(new AI("8026", "Identification of pieces of a trade item (ITIP) contained in a logistic unit", "ITIP CONTENT", 18, true));
			// Empty title; Description still feeds ToString.
			aiList.Add(new AI("8110", "Coupon code identification for use in North America", "", 0, 70));
			aiList.Add(new AI("8111", "Loyalty points of a coupon", "POINTS", 4, true));
			aiList.Add(new AI("8112", "Positive offer file coupon code identification for use in North America", "", 0, 70));
			aiList.Add(new AI("8200", "Extended Packaging URL", "PRODUCT URL", 0, 70));
			// 90 to 99 share a title, and 91 to 99 share a description; their codes differ, so
			// each gets its own key in All.
			aiList.Add(new AI("90", "Information mutually agreed between trading partner", "INTERNAL", 0, 30));
			aiList.Add(new AI("91", "Company internal information", "INTERNAL", 0, 90));
			aiList.Add(new AI("92", "Company internal information", "INTERNAL", 0, 90));
			aiList.Add(new AI("93", "Company internal information", "INTERNAL", 0, 90));
			aiList.Add(new AI("94", "Company internal information", "INTERNAL", 0, 90));
			aiList.Add(new AI("95", "Company internal information", "INTERNAL", 0, 90));
			aiList.Add(new AI("96", "Company internal information", "INTERNAL", 0, 90));
			aiList.Add(new AI("97", "Company internal information", "INTERNAL", 0, 90));
			aiList.Add(new AI("98", "Company internal information", "INTERNAL", 0, 90));
			aiList.Add(new AI("99", "Company internal information", "INTERNAL", 0, 90));

			// Built after the list is complete, so the named properties are already assigned when
			// All is filled.
			All = new Dictionary<string, AI>();
			for (var i = 0; i < aiList.Count; i++)
			{
				var ai = aiList[i];
				// The i == 0 check seeds both bounds from the first entry, because the static ints
				// start at 0 and "<" could never lower MinAICodeLength below that. Trace: "00"
				// sets both bounds to 2, "240" raises the max to 3, "7001" raises it to 4, and the
				// min stays 2.
				if (i == 0 || ai.AICode.Length > MaxAICodeLength)
					MaxAICodeLength = ai.AICode.Length;

				// Lengths are counted for every list item, including any whose code is repeated.
				if (i == 0 || ai.AICode.Length < MinAICodeLength)
					MinAICodeLength = ai.AICode.Length;

				// Indexer assignment, not Add: a repeated code would replace the earlier entry
				// silently rather than throw. Keys are bare codes, so "3102" is not a key; only
				// "310" is.
				All[ai.AICode] = ai;
			}
		}

		/// <summary>
		/// Sorts null before any instance, treats two nulls as equal, and otherwise compares codes
		/// as strings.
		/// </summary>
		private class DefaultComparer : IComparer<AI>
		{
			public int Compare(AI x, AI y)
			{
				// x.AICode is only read once x is known to be non-null, and y is checked before
				// y.AICode is read.
				if(x != null)
				{
					return y != null ?
						x.AICode.CompareTo(y.AICode) :
						1;
				}
				else
				{
					// x is null here: it is equal to a null y and sorts before a non-null y.
					return y != null ? -1 : 0;
				}
			}
		}

		/// <summary>
		/// Nested enum for the digit that may follow the code. Apart from ExtraDigit itself, the
		/// constructor treats Point and Serial alike: each adds one to AICodeLength.
		/// </summary>
		public enum ExtraDigitType
		{
			None, Point, Serial
		}

		/// <summary>
		/// Fixed length: the same value becomes both bounds, so the chain below sets
		/// SeparatorRequired to false.
		/// </summary>
		private AI(string code, string description, string title, int fixedLength) :
			this(code, description, title, fixedLength, fixedLength)
		{ }
		/// <summary>
		/// Min/max form with no extra digit; it forwards to the overload that derives the separator
		/// flag.
		/// </summary>
		private AI(string code, string description, string title, int minLength, int maxLength)
			: this(code, description, title, minLength, maxLength, ExtraDigitType.None)
		{ }
		/// <summary>
		/// Derives SeparatorRequired as minLength != maxLength. Example: 0..20 gives true, and 6..6
		/// gives false.
		/// </summary>
		private AI(string code, string description, string title, int minLength, int maxLength, ExtraDigitType extraDigit) :
			this(code, description, title, minLength, maxLength, extraDigit, minLength != maxLength)
		{ }
		/// <summary>
		/// Fixed length with an extra digit; it reuses the derivation above, so the separator flag
		/// is false.
		/// </summary>
		private AI(string code, string description, string title, int fixedLength, ExtraDigitType extraDigit) :
			this(code, description, title, fixedLength, fixedLength, extraDigit)
		{ }
		/// <summary>
		/// Fixed length with no extra digit and an explicit separator flag, which skips the
		/// derivation.
		/// </summary>
		private AI(string code, string description, string title, int fixedLength, bool separatorRequired) :
			this(code, description, title, fixedLength, fixedLength, ExtraDigitType.None, separatorRequired)
		{ }
		/// <summary>
		/// Every other constructor ends here, and this is the only place that sets the instance
		/// properties.
		/// </summary>
		private AI(string code, string description, string title, int minLength, int maxLength, ExtraDigitType extraDigit, bool separatorRequired)
		{
			AICode = code;
			Description = description;
			Title = title;
			MinDataLength = minLength;
			MaxDataLength = maxLength;
			ExtraDigit = extraDigit;
			SeparatorRequired = separatorRequired;
			// Example: "01" with None gives 2, and "310" with Point gives 4.
			AICodeLength = AICode.Length + ((ExtraDigit == ExtraDigitType.None) ? 0 : 1);

			// Example: "(01): Global Trade Item Number (GTIN)".
			_text = "(" + AICode + "): " + Description;
		}

	
		/// <summary>
		/// Value equality by code. A null left operand is handled here, because calling Equals on
		/// it would throw.
		/// </summary>
		public static bool operator ==(AI left, AI right)
		{
			if (ReferenceEquals(left, null))
				return ReferenceEquals(right, null);

			// Goes to Equals(AI), which compares AICode; Equals(object) does not take part in this
			// call.
			return left.Equals(right);
		}

		public static bool operator !=(AI left, AI right)
		{
			return !(left == right);
		}

		/// <summary>
		/// All four relational operators call CompareTo on the left operand, so a null left or
		/// right operand throws NullReferenceException. Ordering is by string, not number: "240"
		/// &lt; "30" and "7001" &lt; "703".
		/// </summary>
		public static bool operator >(AI left, AI right)
		{
			return (left.CompareTo(right) > 0);
		}

		public static bool operator >=(AI left, AI right)
		{
			return (left.CompareTo(right) >= 0);
		}

		public static bool operator <(AI left, AI right)
		{
			return (left.CompareTo(right) < 0);
		}

		public static bool operator <=(AI left, AI right)
		{
			return (left.CompareTo(right) <= 0);
		}

		/// <summary>
		/// Hashes only AICode, matching Equals, so equal entries land in the same bucket of a
		/// dictionary or set.
		/// </summary>
		public override int GetHashCode()
		{
			return AICode.GetHashCode();
		}

		/// <summary>
		/// Returns false for null or for any object that is not an AI; otherwise it defers to the
		/// code comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			var ai = obj as AI;
			if (ai == null)
				return false;
			return Equals(ai);
		}

		/// <summary>
		/// Returns the text built in the constructor, without formatting it again.
		/// </summary>
		public override string ToString()
		{
			return _text;
		}


		/// <summary>
		/// Matches on AICode alone, so Description, Title and the lengths play no part.
		/// </summary>
		public bool Equals(AI other)
		{
			// This goes through operator ==. For a non-null other, that calls other.Equals(null),
			// whose own null check ends in ReferenceEquals(null, null), so the recursion stops
			// after a few calls.
			if (other == null)
				return false;

			return AICode == other.AICode;
		}

		/// <summary>
		/// String comparison of the codes. A null other throws, because other.AICode is read
		/// without a check.
		/// </summary>
		public int CompareTo(AI other)
		{
			return AICode.CompareTo(other.AICode);
		}
	}
}
