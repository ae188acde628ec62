/*
 * Declares the chart kinds as a numbered enum and gathers the string keys, group keys, message
 * texts and numeric limits that other code uses instead of repeating literals. The key strings
 * have no structure beyond their text. Some item keys repeat their group's name as a prefix and
 * others do not, so code must use the full constant rather than build the text. Every member is a
 * compile-time const, so its value is copied into each assembly that references it, and a change
 * takes effect there only after that assembly is rebuilt.
 */
using System.Collections.Generic;

namespace Mesa
{
    /// <summary>
    /// Every member has an explicit value, so reordering the list keeps the numbers. The values run
    /// without gaps from InValid at -1 to TreeMapChart at 52. Casting any other int, for example
    /// (ChartType)53, still compiles and yields an unnamed value for which Enum.IsDefined returns
    /// false.
    /// </summary>
    public enum ChartType
    {
        /// <summary>
        /// InValid is the only negative member, so it stays distinct from default(ChartType). That
        /// default is ColumnChart, because ColumnChart is 0.
        /// </summary>
        InValid = -1,
        ColumnChart = 0,
        BarChart = 1,
        AreaChart = 2,
        LineChart = 3,
        PieChart = 4,
        BubbleChart = 5,
        ScatterChart = 6,
        HeatMapChart = 7,
        /// <summary>
        /// The numbering does not group flat and 3D kinds: BarChart3D is 8 while SplineChart3D is
        /// 49. No range test on the value can tell a 3D kind from a flat one; such a test needs an
        /// explicit list of members.
        /// </summary>
        BarChart3D = 8,
        ColumnChart3D = 9,
        AreaChart3D = 10,
        LineChart3D = 11,
        HeatMapChart3D = 12,
        PieChart3D = 13,
        CandleChart = 14,
        StackBarChart = 15,
        StackColumnChart = 16,
        Stack3DColumnChart = 17,
        Stack3DBarChart = 18,
        RadarChart = 19,
        DoughnutChart = 20,
        SplineChart = 21,
        SplineAreaChart = 22,
        ColumnLineChart = 23,
        ScatterLineChart = 24,
        StepLineChart = 25,
        StepAreaChart = 26,
        GanttChart = 27,
        PolarChart = 28,
        ParetoChart = 29,
        StackAreaChart = 30,
        StackLineChart = 31,
        StackSplineChart = 32,
        StackSplineAreaChart = 33,
        Composite = 34,
        DoughnutChart3D = 35,
        CylinderStackColumnChart3D = 36,
        CylinderStackBarChart3D = 37,
        CylinderColumnChart3D = 38,
        CylinderBarChart3D = 39,
        BoxChart = 40,
        ProbabilityChart = 41,
        PointChart3D = 42,
        BubbleChart3D = 43,
        FunnelChart = 44,
        FunnelChart3D = 45,
        PyramidChart = 46,
        PyramidChart3D = 47,
        ConeChart3D = 48,
        SplineChart3D = 49,
        SplineAreaChart3D = 50,
        HistogramChart = 51,
        TreeMapChart = 52,
    }

    /// <summary>
    /// This class contains constant values used throughout the MesaUtilitiesBase assembly
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// CBCOMMA and CBCOLON hold their own identifiers as text; neither string contains a comma
        /// or colon character.
        /// </summary>
        public const string CBCOMMA = "CBCOMMA";
        public const string CBCOLON = "CBCOLON";

        //Time/Expense Settings
        public const string TES_GROUPKEY = "TimeExpenseSettings";
        /// <summary>
        /// The time/expense item keys below do not repeat the TimeExpenseSettings group text,
        /// unlike the time sheet keys further down. They stay distinct from other bare keys only if
        /// they are kept apart by group.
        /// </summary>
        public const string TES_ALWAYSSHOWALLTIMEINPUTFIELDS = "AlwaysShowAllTimeInputFields";
        public const string TES_SHOWCREDITHOURS = "ShowCreditHours";
        public const string TES_BILLINGCODEDROPDOWNLABEL = "BillingCodeDropDownLabel";
        public const string TES_SECONDARYCODEDROPDOWNLABEL = "SecondaryCodeDropDownLabel";
        public const string TES_SHOWSECONDARYCODEDROPDOWN = "ShowSecondaryCodeDropDown";
        public const string TES_REQUIRESECONDARYCODE = "RequireSecondaryCode";
        public const string TES_DEFAULTTIMECODE = "DefaultTimeCode";
        public const string TES_DEFAULTSECONDARYCODE = "DefaultSecondaryCode";
        public const string TES_DEFAULTHARDCOSTEXPENSECODE = "DefaultHardCostExpenseCode";
        public const string TES_DEFAULTSOFTCOSTEXPENSECODE = "DefaultSoftCostExpenseCode";
        public const string TES_SHOWBILLINGCODEDROPDOWN = "ShowBillingCodeDropDown";
        public const string TES_BILLINGCODECLASS = "BillingCodeClass";
        public const string TES_SECONDARYCODECLASS = "SecondaryCodeClass";
        public const string TES_SHOWDOCUMENT = "ShowDocument";
        public const string TES_SHOWPRIVATENOTES = "ShowPrivateNotes";

        //Time/Expense Payment Settings
        public const string TEPS_GROUPKEY = "TimeExpensePaymentSettings";
        /// <summary>
        /// Terms is a short bare key, so only its group key separates it from any other key with
        /// the same text.
        /// </summary>
        public const string TEPS_TERMS = "Terms";

        // TimeSheet settings
        public const string TSS_GROUPKEY = "TimeSheetSettings";
        /// <summary>
        /// Each time sheet key repeats "TimeSheetSettings_" inside its own text, so it differs from
        /// the bare time/expense keys even when both sit side by side.
        /// </summary>
        public const string TSS_BILLINGENTRYBILLABLEOBJECTCLIENTFIELDID = "TimeSheetSettings_BillingEntryBillableObjectClientFieldId";
        public const string TSS_BILLINGENTRYINVOICESTATUSFIELDID = "TimeSheetSettings_BillingEntryInvoiceStatusFieldId";
        public const string TSS_ROUNDQTYMINHRS = "TimeSheetSettings_RoundQtyMinHrs";        // boolean
        public const string TSS_ROUNDQTYMETHOD = "TimeSheetSettings_RoundQtyMethod";        // int?
        public const string TSS_ROUNDALLBILLS = "TimeSheetSettings_RoundAllBills";        // int?

        //Interest Settings
        public const string INTEREST_GROUPKEY = "Interest";
        /// <summary>
        /// The interest item keys are bare words with no group prefix, the same pattern as the
        /// time/expense keys.
        /// </summary>
        public const string INTEREST_CHARGEINTEREST = "ChargeInterest";
        public const string INTEREST_ANNUALRATE = "AnnualRate";
        public const string INTEREST_CHARGEAFTERDAYS = "ChargeAfterDays";
        public const string INTEREST_GRACEPERIODDAYS = "GracePeriodDays";
        public const string INTEREST_MINIMUMINTEREST = "MinimumInterest";
        public const string INTEREST_COMPOUNDINTEREST = "CompoundInterest";
        public const string INTEREST_CHARGEINTERESTONTAXES = "ChargeInterestOnTaxes";

        //EBilling Settings
        public const string EBILLING_GROUPKEY = "EBilling";

        //Currency Settings
        public const string CURRENCY_GROUPKEY = "Currency";
        /// <summary>
        /// This item key carries a "Currency_" prefix of its own, while the currency group key
        /// above is just "Currency".
        /// </summary>
        public const string CURRENCY_DEFAULTCURRENCYTYPE = "Currency_DefaultCurrencyType";

        //Culture Settings
        public const string CULTURE_DEFAULTCULTURE = "Culture_DefaultCulture";

        //Payment lookups (change dialog)
        public const string ACTIVITYBILLABLELOOKUP = "ActivityBillableLookup";

        /// <summary>
        /// Each lookup name here equals its identifier written in mixed case. Code that spells such
        /// a text out as a literal instead of using the constant is not checked by the compiler, so
        /// a changed text would silently stop matching it.
        /// </summary>
        public const string CREDITBILLABLELOOKUP = "CreditBillableLookup";

        public const string DOCUMENTBILLABLELOOKUP = "DocumentBillableLookup";

        public const string INVOICEBILLABLELOOKUP = "InvoiceBillableLookup";

        public const string INVOICECONTACTLOOKUP = "InvoiceContactLookup";

        public const string INVOICESTATUSLOOKUP = "InvoiceStatusLookup";

        public const string PAYMENTBILLABLELOOKUP = "PaymentBillableLookup";

        public const string REFUNDBILLABLELOOKUP = "RefundBillableLookup";

        public const string TRANSFERBILLABLELOOKUP = "TransferBillableLookup";

        /// <summary>
        /// The three line-item keys share the "LineItemFields_" prefix and differ only in the
        /// suffix.
        /// </summary>
        public const string LINEITEMFIELDS_STAFFCATEGORY = "LineItemFields_StaffCategory";

        public const string LINEITEMFIELDS_CLIENT = "LineItemFields_Client";
        
        public const string LINEITEMFIELDS_COMPANY = "LineItemFields_Company";

        //NetDocuments Settings
        public const string NETDOCUMENTS_CONNECT = "NetDocuments_Connect";

        /// <summary>
        /// All keys in this block share one text prefix. The parent and child sets mirror each
        /// other (AttributeNumber, Object, Field, NameField, TypeField), so each parent key has a
        /// matching child key.
        /// </summary>
        public const string NETDOCUMENTS_CLIENT_ID = "NetDocuments_Client_Id";

        public const string NETDOCUMENTS_CLIENT_SECRET = "NetDocuments_Client_Secret";

        public const string NETDOCUMENTS_REFRESHTOKEN = "NetDocuments_RefreshToken";

        public const string NETDOCUMENTS_REFRESHTOKENEXPIRATION = "NetDocuments_RefreshTokenExpiration";

        public const string NETDOCUMENTS_LOGINURL = "NetDocuments_LoginUrl";

        public const string NETDOCUMENTS_APIURL = "NetDocuments_ApiUrl";

        public const string NETDOCUMENTS_USERID = "NetDocuments_UserId";

        public const string NETDOCUMENTS_USERNAME = "NetDocuments_UserName";

        public const string NETDOCUMENTS_USEREMAIL = "NetDocuments_UserEmail";

        public const string NETDOCUMENTS_CABINETID = "NetDocuments_CabinetId";

        public const string NETDOCUMENTS_REPOSITORYID = "NetDocuments_RepositoryId";

        public const string NETDOCUMENTS_PARENTATTRIBUTENUMBER = "NetDocuments_ParentAttributeNumber";

        public const string NETDOCUMENTS_PARENTOBJECT = "NetDocuments_ParentObject";

        public const string NETDOCUMENTS_PARENTFIELD = "NetDocuments_ParentField";

        public const string NETDOCUMENTS_PARENTNAMEFIELD = "NetDocuments_ParentNameField";

        public const string NETDOCUMENTS_PARENTTYPEFIELD = "NetDocuments_ParentTypeField";

        public const string NETDOCUMENTS_CHILDATTRIBUTENUMBER = "NetDocuments_ChildAttributeNumber";

        public const string NETDOCUMENTS_CHILDOBJECT = "NetDocuments_ChildObject";

        public const string NETDOCUMENTS_CHILDFIELD = "NetDocuments_ChildField";

        public const string NETDOCUMENTS_CHILDNAMEFIELD = "NetDocuments_ChildNameField";

        public const string NETDOCUMENTS_CHILDTYPEFIELD = "NetDocuments_ChildTypeField";

        public const string NETDOCUMENTS_CUSTOMATTRIBUTESETTINGS = "NetDocuments_CustomAttributeSettings";

        public const string NETDOCUMENTS_SYNCALLSTATUSID = "NetDocuments_SyncAllStatusId";

        public const string NETDOCUMENTS_USEFEDERATEDIDENTITY = "NetDocuments_UseFederatedIdentity";

        //Accounting settings
        public const string INCLUDEACCOUNTING = "IncludeAccounting";

        /// <summary>
        /// Unlike the groups above, these accounting keys do not embed their group's text, even
        /// though ACCOUNTINGSETTINGS_GROUPKEY is declared among them.
        /// </summary>
        public const string PAGEACCOUNTINGTABLES = "PageAccountingTables";

        public const string ACCOUNTINGSTYLESETTING = "AccountingUsesBillingCodesStyle";

        public const string ACCOUNTINGMETHODSETTING = "AccountingUsesCashBasis";

        public const string ACCOUNTINGPERIODENDS = "AccountingPeriodEnds";

        /// <summary>
        /// This is a composite format with two slots. For example,
        /// string.Format(ACCOUNTINGPERIODENDSFORMAT, "A", "B") yields "A-B", and passing fewer than
        /// two arguments throws FormatException.
        /// </summary>
        public const string ACCOUNTINGPERIODENDSFORMAT = "{0}-{1}";

        public const string ACCOUNTINGSETTINGS_GROUPKEY = "AccountingSettings";

        public const string FIRMNAMEFORTRUSTCHECKS = "FirmNameForTrustChecks";

        public const string CLOSINGDATE = "ClosingDate";

        public const string ACCOUNTINGOPENINGDATE = "AccountingOpeningDate";

        public const string JOURNALENTRIESIGNORECOMMENCEMENTDATE = "JournalEntriesIgnoreCommencementDate";

        public const string ACCOUNTINGJOURNALENTRYAUTONUMBER = "AccountingJournalEntryAutoNumber";

        /// <summary>
        /// These two keys are bare words with no prefix.
        /// </summary>
        public const string SELECTEDEXPENSEACCOUNTS = "SelectedExpenseAccounts";
        public const string DEFAULTSELECTEDACCOUNTS = "DefaultSelectedAccounts";

        //Online Payments

        public const string PAYMENTPROCESSOR = "PAYMENTPROCESSOR";

        /// <summary>
        /// PAYMENTPROCESSOR and the next key hold their identifiers in upper case, unlike the
        /// mixed-case keys that follow.
        /// </summary>
        public const string LAWPAY = "LAWPAY";

        /// <summary>
        /// The identifier prefix PPServer_ does not appear in the text. Most of these strings start
        /// with "PaymentProcessor_", the four account keys use another prefix, and the object key
        /// further down has no prefix at all. Search by the string, not the identifier.
        /// </summary>
        public const string PPServer_PAYNEWTOOLD = "PaymentProcessor_PayNewToOld";

        public const string PPServer_PAYBUTTONBYDEFAULT = "PaymentProcessor_PayButtonByDefault";

        /// <summary>
        /// The operating and trust accounts each have a Test key and a Live key, four in all. They
        /// are declared as operating test, trust test, trust live, operating live.
        /// </summary>
        public const string PPServer_LAWPAYOPERATINGACCOUNTTEST = "LawPay_OperatingAccountTest";

        public const string PPServer_LAWPAYTRUSTACCOUNTTEST = "LawPay_TrustAccountTest";

        public const string PPServer_LAWPAYTRUSTACCOUNTLIVE = "LawPay_TrustAccountLive";

        public const string PPServer_LAWPAYOPERATINGACCOUNTLIVE = "LawPay_OperatingAccountLive";

        public const string PPServer_PAYMENTOPTIONS = "PaymentProcessor_PaymentOptions"; // those that the PayOnline system should make available to paying customers (right now Match to Invoice is always available; option to match to other transactions are here as well)

         // bool  if true, any overpayment of an invoice balance will be applied to the object's trust
        public const string PPServer_AllowOverpaymentsToTrust = "PaymentProcessor_AllowOverpaymentsToTrust";

        public const string PPObject_TORLAROTRUSTACCOUNTTOUSE = "TorlaroTrustAccountToUse";

        /// <summary>
        /// The six convenience-fee keys share the "PaymentProcessor_" prefix. Rate and tax-rate
        /// values are read under separate keys from the on/off switches.
        /// </summary>
        public const string PPServer_ConvenienceFeeRate = "PaymentProcessor_ConvenienceFeeRate";
        public const string PPServer_DisplayConvenienceFeeDialog = "PaymentProcessor_DisplayConvenienceFeeDialog";
        /// <summary>
        /// The text here says "IsCreditCardConvenienceFeeTaxable", which is longer than the
        /// identifier suggests.
        /// </summary>
        public const string PPServer_IsConvenienceFeeTaxable = "PaymentProcessor_IsCreditCardConvenienceFeeTaxable";
        public const string PPServer_ConvenienceFeeTaxRate = "PaymentProcessor_ConvenienceFeeTaxRate";
        public const string PPServer_ApplyConvenienceFee = "PaymentProcessor_ApplyConvenienceFee";
        public const string PPServer_ConvenienceFeeApplyOptions = "PaymentProcessor_ConvenienceFeeApplyOptions";


        //Generate Bills
        public const string GENERATEBILLS = "GENERATEBILLS";

        /// <summary>
        /// GENERATEBILLS repeats its identifier in upper case, while this key repeats its
        /// identifier in mixed case.
        /// </summary>
        public const string GenerateBills_FeeExpenseDisplaySettings = "GenerateBills_FeeExpenseDisplaySettings";

        //Colors Settings
        public const string COLORS_SHOWACTIVITIESINUSERSCOLOR = "Colors_ShowActivitiesInUsersColor";

        //FileSystem Settings
        public const string FILESYSTEM_DEFAULTFOLDERS_PREFIX = "FileSystem_DefaultFolders_";  //followed by AccessLevel (e.g. "Public", "Private", etc.)

        //Security settings
        public const string ENABLE_2FACTOR_AUTH = "Enable2FactorAuth";
        /// <summary>
        /// This is a bare key with no group prefix, paired in position with the two-factor switch
        /// above.
        /// </summary>
        public const string REMEMBERED_DEVICE_COOKIE_DURATION = "RememberedDeviceCookieDuration";

        //List Settings
        public const string MAXROWSFORALLITEMSFILTER = "MaxRowsForAllItemsFilter";

        //Manage Payments Settings
        public const string USEPOSTING = "UsePosting";
        /// <summary>
        /// These payment keys are bare names; their values are read from wherever callers store
        /// them, and nothing here fixes their type.
        /// </summary>
        public const string AUTOTRUSTPAYMENTDESC = "AutoTrustPaymentDesc";
        public const string AUTORETAINERPAYMENTDESC = "AutoRetainerPaymentDesc";
        public const string PAYMENTALLOCATIONORDER = "PaymentAllocationOrder";
        public const string CREDITALLOCATIONORDER = "CreditAllocationOrder";

        /// <summary>
        /// The group key "BillableSettings" is repeated as the prefix of its one item key below.
        /// </summary>
        public const string BILLABLESETTINGSGROUPKEY = "BillableSettings";
        public const string BILLABLESETTINGS_NONBILLABLE = "BillableSettings_NonBillable";

        public const string PLAIDSETTING_KEY = "PlaidSettings";
        /// <summary>
        /// "TransactionId" is a short sub-key name, distinct only when combined with the key above
        /// it.
        /// </summary>
        public const string PLAIDSETTING_TRANSACTIONID = "TransactionId";

        /// <summary>
        /// These sub-keys are short, unprefixed words such as "Email", so the same text can appear
        /// under different parent keys without clashing only if the parent key is part of the
        /// lookup.
        /// </summary>
        public const string USER_DISPLAY_NAME_SUBKEY = "DisplayName";
        public const string USER_EMAIL_SUBKEY = "Email";
        public const string USER_PHONE_MOBILE_SUBKEY = "PhoneMobile";
        public const string USER_DEVICE_ID_KEY = "UserDeviceId";

        /// <summary>
        /// The verification key has three sub-keys below it: the code itself and two counters.
        /// </summary>
        public const string DEVICE_VERIFICATION_KEY = "DeviceVerification";
        public const string VERIFICATION_CODE_SUBKEY = "VerificationCode";
        public const string WRONG_CODE_COUNTER_SUBKEY = "WrongCodes";
        public const string INVALIDATED_CODE_COUNTER_SUBKEY = "InvalidatedCodes";
        /// <summary>
        /// This is an int rather than a TimeSpan because a const can only hold a primitive, string
        /// or enum value. TimeSpan.FromMinutes(DEVICE_VERIFICATION_CODE_DURATION_IN_MINUTES) gives
        /// a ten-minute span.
        /// </summary>
        public const int DEVICE_VERIFICATION_CODE_DURATION_IN_MINUTES = 10;

        /// <summary>
        /// The text "deleteAfterUse" differs from the identifier; only the text exists at run time.
        /// </summary>
        public const string UNREMEMBERED_DEVICE_DATA = "deleteAfterUse";

        /// <summary>
        /// The text is "DisallowMatterToSetRates", not the identifier's wording.
        /// </summary>
        public const string DISALLOWMATTERSETTING = "DisallowMatterToSetRates";

        //Rates

        public const string RATETABLECONFIGURATION = "RateTableConfiguration";

        public const string RATETABLEID = "RateTableId";

        /// <summary>
        /// These two are full sentences rather than keys. Any code that compares an error message
        /// by its text depends on this exact wording.
        /// </summary>
        public const string ErrMsgAccountWouldOverdraw = "At least one account would be overdrawn by this transaction";

        public const string ErrPreviousTrustAccountWouldGoNegative = "This will cause the previous trust account balance to go negative";

        /// <summary>
        /// The asterisks set this marker apart from ordinary names, but it is still a plain string
        /// that matches only by exact, case-sensitive ordinal comparison.
        /// </summary>
        public const string CHARTS_NONE = "*CBNone*";

        /// <summary>
        /// This holds the text "false", not a bool. false.ToString() returns "False", so a
        /// case-sensitive comparison with it fails.
        /// </summary>
        public const string REPORTS_HIDDEN_CELL_ISALLDAYEVENT = "false";

        /// <summary>
        /// "cbObjectId" is mixed case, so a case-sensitive column match needs this exact spelling.
        /// </summary>
        public const string REPORTS_HIDDEN_OBJECTID_COLUMN = "cbObjectId";

        /// <summary>
        /// The max number of guids in csv form that can be included in sql with a condition of "in", "not in", 
        /// "object_id in", "object_id not in" because SQL Server max length for varchar is 8000 
        ///    216 x (36 + 1 for comma separation) = 7992 + room for around 7 more - to leave room for things around it
        ///    but 8000 also the max length for a single quoted static parameter value in SC report UI
        /// </summary>
        public const int MAX_GUIDS_IN_SQL_VARCHAR_CSV = 216;
    }
}
