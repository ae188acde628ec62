/*
 * Defines the value sets shared across the utilities as enums, plus the interop types used with
 * the Windows assembly cache. Several enums attach System.ComponentModel.Description text for
 * display, which must be read by reflection because ToString and Enum.Parse see only member names.
 * Some are [Flags] sets whose composite members are built from single bits, while others merely
 * use hex literals and do not combine. Sentinel members sit at -1 or 0 depending on the enum, so
 * default(T) lands on a named member in some enums and on an unnamed 0 in others. A second
 * namespace at the end holds one more enum.
 */
using System;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace MesaUtilities
{
    /// <summary>
    /// The values are explicit and contiguous from 0 to 4. Invalid is the highest value, not a
    /// negative one, so a test such as level &lt; AccessLevel.Invalid accepts exactly the four real
    /// levels.
    /// </summary>
    public enum AccessLevel
    {
        Public = 0
        ,
        /// <summary>
        /// ReadOnly.ToString() returns "ReadOnly"; only reflection over the attribute yields "Read
        /// Only". The other four members have no attribute, so display code needs a fallback to the
        /// member name.
        /// </summary>
        [System.ComponentModel.Description("Read Only")]
        ReadOnly = 1
        ,
        Private = 2
        ,
        Custom = 3
        ,
        Invalid = 4
    }

    /// <summary>
    /// Deny sits below None, so default(AccessRightsLevel) is None rather than Deny.
    /// </summary>
    public enum AccessRightsLevel
    {
        Deny = -1
        ,
        None = 0
        ,
        Allow = 1
        ,
        Both = 2
    }

    /// <summary>
    /// The combined categories are separate values, not bit unions. There is no [Flags], and
    /// IncomeAndExpense is 5, whereas Income | Expense would be 3 | 4 = 7, which names no member. A
    /// combined category must be compared by value.
    /// </summary>
    public enum AccountCategories
    {
        /// <summary>
        /// All is 0, so it is also default(AccountCategories), and it is the only member without a
        /// Description.
        /// </summary>
        All = 0
        ,
        [System.ComponentModel.Description("Asset")]
        Asset = 1
        ,
        [System.ComponentModel.Description("Liability")]
        Liability = 2
        ,
        [System.ComponentModel.Description("Income")]
        Income = 3
        ,
        [System.ComponentModel.Description("Expense")]
        Expense = 4
        ,
        [System.ComponentModel.Description("Income and Expense")]
        IncomeAndExpense = 5
        ,
        [System.ComponentModel.Description("Equity")]
        Equity = 6
        ,
        [System.ComponentModel.Description("Bank")]
        Bank = 7
        ,
        [System.ComponentModel.Description("Bank and Undeposited Funds")]
        BankAndUDFP = 8
        ,
        [System.ComponentModel.Description("Trust Account")]
        Trust = 9
        ,
        [System.ComponentModel.Description("Bank and Pending Trust to Operating and Pending Operating to Trust")]
        BankAndPending = 10
        ,
        [System.ComponentModel.Description("Checking")]
        Checking = 11
        ,
        [System.ComponentModel.Description("Savings")]
        Savings = 12
        ,
        [System.ComponentModel.Description("Credit Card")]
        CreditCard = 13
        ,
        [System.ComponentModel.Description("Bank and Credit Card")]
        BankAndCreditCard = 14
        ,
        [System.ComponentModel.Description("Trust and Undeposited Funds")]
        TrustAndUDFT = 15
        ,
        [System.ComponentModel.Description("Bank With Trust")]
        BankWithTrust = 16
        ,
        [System.ComponentModel.Description("Bank, Trust, and Credit Card")]
        BankTrustAndCreditCard = 17
        ,
        [System.ComponentModel.Description("Income and Liability")]
        IncomeAndLiability = 18
    }

    /// <summary>
    /// Numbering starts at 1, so default(AccountSubtypes) is 0 and names no member. The text before
    /// each underscore exists only in the name; the values 1 to 8 carry no grouping.
    /// </summary>
    public enum AccountSubtypes
    {
        [System.ComponentModel.Description("Checking")]
        Bank_Checking = 1
        ,
        [System.ComponentModel.Description("Money Market")]
        Bank_MoneyMarket = 2
        ,
        [System.ComponentModel.Description("Savings")]
        Bank_Savings = 3
        ,
        [System.ComponentModel.Description("Trust Account")]
        Bank_TrustAccount = 4
        ,
        [System.ComponentModel.Description("Trust")]
        CurrentLiabilities_Trust = 5
        ,
        [System.ComponentModel.Description("COGS")]
        Expense_COGS = 6
        ,
        [System.ComponentModel.Description("Other Expense")]
        Expense_Other = 7
        ,
        [System.ComponentModel.Description("Other Income")]
        Income_Other = 8
    }

    /// <summary>
    /// This enum also starts at 1, so a zero value here means none of the three protocols.
    /// </summary>
    public enum AccountSettingsChangedProtocol
    {
        Future = 1
        ,
        All = 2
        ,
        ByDate = 3
    }

    /// <summary>
    /// The values run from 1 to 12, and each has a Description whose text can differ from the name,
    /// for example EquityCapitalInvestment and "Equity (Capital Investment)".
    /// </summary>
    public enum AccountTypes
    {
        [System.ComponentModel.Description("Current Asset")]
        CurrentAsset = 1
        ,
        [System.ComponentModel.Description("Current Liability")]
        CurrentLiability = 2
        ,
        [System.ComponentModel.Description("Income")]
        Income = 3
        ,
        [System.ComponentModel.Description("Expense")]
        Expense = 4
        ,
        [System.ComponentModel.Description("Equity (Capital Investment)")]
        EquityCapitalInvestment = 5
        ,
        [System.ComponentModel.Description("Equity (Capital Withdrawal)")]
        EquityCapitalWithdrawal = 6
        ,
        [System.ComponentModel.Description("Long Term Liability")]
        LongTermLiability = 7
        ,
        [System.ComponentModel.Description("Other Asset")]
        OtherAsset = 8
        ,
        [System.ComponentModel.Description("Fixed Asset")]
        FixedAsset = 9
        ,
        [System.ComponentModel.Description("Bank")]
        Bank = 10
        ,
        [System.ComponentModel.Description("Retained Earnings")]
        RetainedEarnings = 11
        ,
        [System.ComponentModel.Description("Credit Card")]
        CreditCard = 12
    }

    /// <summary>
    /// Active is 0, so an uninitialized value reads as Active.
    /// </summary>
    public enum ActiveObjects
    {
        Active = 0
        ,
        Inactive = 1
        ,
        Both = 2
    }

    /// <summary>
    /// SingleInstance is 0 and is therefore the default.
    /// </summary>
    public enum ActivityEventType
    {
        SingleInstance = 0
        ,
        Occurrence = 1
        ,
        Exception = 2
        ,
        SeriesMaster = 3
    }

    /// <summary>
    /// None is -1, so default(ActivityGroupType) is Field, not None.
    /// </summary>
    public enum ActivityGroupType
    {
        None = -1
        ,
        Field = 0
        ,
        LinkedType = 1
    }

    /// <summary>
    /// ActivityType numbers from 1, while ActivityTypeFilter below numbers from 0. A direct cast
    /// mixes them up: (ActivityTypeFilter)ActivityType.Task gives Both, and
    /// (ActivityTypeFilter)ActivityType.Appointment gives Tasks.
    /// </summary>
    public enum ActivityType
    {
        Appointment = 1
        ,
        Task = 2
    }

    public enum ActivityTypeFilter
    {
        Appointments = 0
        ,
        Tasks = 1
        ,
        Both = 2
    }

    /// <summary>
    /// The numbers match CalendarWidgetUserFilter (0, 1, 2), but the two are distinct types, so
    /// moving a value between them needs a cast.
    /// </summary>
    public enum ActivityUserFilter
    {
        [System.ComponentModel.Description("Current user")]
        CurrentUser = 0
        ,
        [System.ComponentModel.Description("All users")]
        AllUsers = 1
        ,
        [System.ComponentModel.Description("Custom")]
        Custom = 2
    }

    /// <summary>
    /// The section values run from 1 to 5 with Total last, so 0 names no section.
    /// </summary>
    public enum AgedReportSections
    {
        Current = 1
        ,
        ThirtyRange = 2
        ,
        SixtyRange = 3
        ,
        NinetyPlus = 4
        ,
        Total = 5
    }

    /// <summary>
    /// Count has the value 3, so a loop from 0 up to Count visits Fee, Expense and Interest but not
    /// Tax (4) or Invalid (5).
    /// </summary>
    public enum AllocationCategory
    {
        Fee = 0
        ,
        Expense = 1
        ,
        Interest = 2
        ,
        Count = 3
        ,
        Tax = 4
        ,
        Invalid = 5
    }

    /// <summary>
    /// None is 0, so the default appends nothing.
    /// </summary>
    public enum AppendMatterNameSetting
    {
        None = 0
        ,
        BeforeSubject = 1
        ,
        AfterSubject = 2
        ,
        AfterDescription = 3
    }

    /// <summary>
    /// Deleted is 0, so an uninitialized change type reads as Deleted.
    /// </summary>
    public enum AuditLogChangeType
    {
        Deleted = 0
        ,
        Updated = 1
        ,
        ReplaceFields = 2
        ,
        Merged = 3
        ,
        Imported = 4
        ,
        AutoNamed = 5
        ,
        FieldCopy = 6
    }

    /// <summary>
    /// UseDateRange is 0 and is therefore the default behavior.
    /// </summary>
    public enum BillDateBehavior
    {
        UseDateRange = 0
        ,
        UseEntryDates = 1
    }

    /// <summary>
    /// Each Include member is one bit, so any mix can be ORed together. For example, IncludeHourly
    /// | IncludeProject is 0x03, which is not IncludeAll.
    /// </summary>
    [Flags]
    public enum BillingFeeArrangementFilter
    {
        None = 0x00
        ,
        IncludeHourly = 0x01
        ,
        IncludeProject = 0x02
        ,
        IncludeSubscription = 0x04
        ,
        /// <summary>
        /// ~None is ~0, which is -1 with every bit set. IncludeAll therefore passes HasFlag for
        /// every single flag, including any bit added later.
        /// </summary>
        IncludeAll = ~None
    }

    /// <summary>
    /// AKA Outstanding Fees Report
    /// </summary>
    [Flags]
    public enum BillingActivityFilter
    {
        None = 0                   // No flags set 
        ,
        FindActivity = 0x01        // Restricts to entries with time or expense activity during the specified period 
        ,
        RestrictToDateRange = 0x02 // Adds a restriction to activity to prior to the specified period.  Only used if FindActivity is set.
        ,
        /// <summary>
        /// The two balance flags take bits 0x4 and 0x8, above the two activity bits, so all four
        /// combine without overlap.
        /// </summary>
        FindPositiveBalances = 0x4
        ,
        FindNegativeBalances = 0x8
        ,
        /// <summary>
        /// This is 0x4 | 0x8 = 0x0C.
        /// </summary>
        FindBalances = FindPositiveBalances | FindNegativeBalances
        ,
        /// <summary>
        /// This is 0x01 | 0x0C = 0x0D.
        /// </summary>
        ActivityAndBalances = FindActivity | FindBalances
        ,
        /// <summary>
        /// This is 0x01 | 0x02 = 0x03.
        /// </summary>
        ActivityRestrictToDate = FindActivity | RestrictToDateRange
        ,
        /// <summary>
        /// This is 0x0D | 0x02 = 0x0F, all four bits.
        /// </summary>
        ActivityAndBalancesAndRestrictToDate = ActivityAndBalances | RestrictToDateRange
    }

    /// <summary>
    /// Time is 1 and Expense is 2, so 0 names no entry type.
    /// </summary>
    public enum BillingEntryTypes
    {
        Time = 1
        ,
        Expense = 2
    }

    /// <summary>
    /// Both members are negative and there is no zero member, so default(BillingSettingsQueries) is
    /// an unnamed 0.
    /// </summary>
    public enum BillingSettingsQueries
    {
        ActiveBillable = -1,
        AllBillable = -2
    }

    /// <summary>
    /// Invalid is -1, so the default view is All.
    /// </summary>
    public enum BillingHomePageViewMode
    {
        Invalid = -1
        ,
        All = 0
        ,
        Posted = 1
        ,
        PreBills = 2
    }

    /// <summary>
    /// ACH is 0 and is therefore the default payment type. Every member has a Description, and only
    /// CreditCard and TrustAccount differ from their names.
    /// </summary>
    public enum BillingPaymentTypes
    {
        [System.ComponentModel.Description("ACH")]
        ACH = 0
        ,
        [System.ComponentModel.Description("Cash")]
        Cash = 1
        ,
        [System.ComponentModel.Description("Check")]
        Check = 2
        ,
        [System.ComponentModel.Description("Credit Card")]
        CreditCard = 3
        ,
        [System.ComponentModel.Description("Other")]
        Other = 4
        ,
        [System.ComponentModel.Description("Trust Account")]
        TrustAccount = 5
    }

    /// <summary>
    /// Normal is 0, so the default is Normal; Remove sits below it at -1.
    /// </summary>
    public enum BillingProcessing
    {
        Remove = -1
        ,
        Normal = 0
        ,
        DoBilling = 1 // Regardless of if there is an associated meeting or exception, do the billing
    }

    /// <summary>
    /// Unbilled is 0 and is the default status.
    /// </summary>
    public enum BillableEventBillingStatus
    {
        Unbilled = 0
        ,
        Billed = 1
        ,
        Excluded = 2
        ,
        NotExcluded = 3
    }

    /// <summary>
    /// Unknown is 0, so an unset event type reads as Unknown.
    /// </summary>
    public enum BillableEventType
    {
        Unknown = 0
        ,
        Phone = 1
        ,
        Text = 2
        ,
        Email = 3
        ,
        Appointment = 4
        ,
        Task = 5
    }

    /// <summary>
    /// ALL is 0 and is the default option.
    /// </summary>
    public enum BillableOption
    {
        ALL = 0
        ,
        BILLABLE = 1
        ,
        NONBILLABLE = 2
    }

    /// <summary>
    /// The month values 1 to 12 match DateTime.Month, so (BudgetSectionNumber)date.Month gives the
    /// month member; for example, a date in May gives MAY (5).
    /// </summary>
    public enum BudgetSectionNumber
    {
        JAN = 1
        ,
        FEB = 2
        ,
        MAR = 3
        ,
        APR = 4
        ,
        MAY = 5
        ,
        JUN = 6
        ,
        JUL = 7
        ,
        AUG = 8
        ,
        SEP = 9
        ,
        OCT = 10
        ,
        NOV = 11
        ,
        DEC = 12
        ,
        /// <summary>
        /// The quarters jump to 20, leaving 13 to 19 unnamed. A quarter can be reached as Quarter1
        /// + (month - 1) / 3; for month 5 that is 20 + 1 = 21, which is Quarter2.
        /// </summary>
        Quarter1 = 20
        ,
        Quarter2 = 21
        ,
        Quarter3 = 22
        ,
        Quarter4 = 23
        ,
        Yearly = 24
    }

    /// <summary>
    /// This uses the same Remove -1 / Normal 0 layout as BillingProcessing, so Normal is its
    /// default too.
    /// </summary>
    public enum BulkItemProcessing
    {
        Remove = -1
        ,
        Normal = 0
        ,
        AvoidUpload = 1
        ,
        MakePrivate = 2
    }

    /// <summary>
    /// CalendarWidgetViewType below has identical names and numbers, but it is a separate type, so
    /// a cast is needed between them.
    /// </summary>
    public enum CalendarFilterProfileViewType
    {
        Private = 0
        ,
        Protected = 1
        ,
        Public = 2
    }

    public enum CalendarWidgetViewType
    {
        Private = 0
        ,
        Protected = 1
        ,
        Public = 2
    }

    public enum CalendarWidgetUserFilter
    {
        Current = 0
        ,
        AllUsers = 1
        ,
        Custom = 2
    }

    /// <summary>
    /// Workflow is 0, so the default filter is Workflow rather than Both.
    /// </summary>
    public enum CalendarWidgetWorkflowFilter
    {
        Workflow = 0
        ,
        NonWorkflow = 1
        ,
        Both = 2
    }

    /// <summary>
    /// Members are declared from highest to lowest. NotShared is -1, so
    /// default(ClientPortalObjectShareStatus) is SharedAndPortalDisabled.
    /// </summary>
    public enum ClientPortalObjectShareStatus
    {
        DocumentEnabledOutOfSync = 3
        ,
        MatterPortalEnabled = 2
        ,
        SharedAndPortalEnabled = 1
        ,
        SharedAndPortalDisabled = 0
        ,
        NotShared = -1
    }

    /// <summary>
    /// The hex literals are sequential, not bits: DOCX is 0x3, which equals TXT | DOC. There is no
    /// [Flags], so these values must not be combined.
    /// </summary>
    public enum CBFullTextFileExtensions
    {
        INVALID = -1
        ,
        TXT = 0x1
        ,
        DOC = 0x2
        ,
        DOCX = 0x3
        ,
        PDF = 0x4
    }

    /// <summary>
    /// INVALID is -1 and numbering starts at 1, so 0 names no method and is the default.
    /// </summary>
    public enum CBFullTextSearchMethods
    {
        INVALID = -1
        ,
        EXACT = 1
        ,
        CONTAINS = 2
        ,
        ANY = 3
        ,
        ALL = 4
        ,
        CONTAINSANY = 5
        ,
        CONTAINSALL = 6
    }

    /// <summary>
    /// Client is 0 and is the default type.
    /// </summary>
    public enum CBMailLogMessageType
    {
        Client = 0
        ,
        Server = 1
        ,
        Connect = 2
        ,
        SSL = 3
    }

    /// <summary>
    /// Each cache flag is a distinct bit, so they can be ORed.
    /// </summary>
    [Flags]
    public enum ASM_CACHE_FLAGS
    {
        ASM_CACHE_ZAP = 0x1
        ,
        ASM_CACHE_GAC = 0x2
        ,
        ASM_CACHE_DOWNLOAD = 0x4
    }

    /// <summary>
    /// The eight comparison bits run from 0x1 to 0x80.
    /// </summary>
    [Flags]
    public enum ASM_CMP_FLAGS
    {
        NAME = 0x1,
        MAJOR_VERSION = 0x2,
        MINOR_VERSION = 0x4,
        BUILD_NUMBER = 0x8,
        REVISION_NUMBER = 0x10,
        PUBLIC_KEY_TOKEN = 0x20,
        CULTURE = 0x40,
        CUSTOM = 0x80,
        /// <summary>
        /// 0xFF is the OR of all eight bits above.
        /// </summary>
        ALL = 0xFF,
        /// <summary>
        /// DEFAULT is 0x100, outside ALL, so ALL | DEFAULT is 0x1FF.
        /// </summary>
        DEFAULT = 0x100
    }

    /// <summary>
    /// The seven display bits run from 0x1 to 0x40, with no combined member.
    /// </summary>
    [Flags]
    public enum ASM_DISPLAY_FLAGS
    {
        VERSION = 0x1,
        CULTURE = 0x2,
        PUBLIC_KEY_TOKEN = 0x4,
        PUBLIC_KEY = 0x8,
        CUSTOM = 0x10,
        PROCESSORARCHITECTURE = 0x20,
        LANGUAGEID = 0x40
    }

    /// <summary>
    /// Definition of the items included in a .NET assembly
    /// </summary>
    public enum ASM_NAME
    {
        /// <summary>
        /// Only the first member has an explicit value, so the rest number upward from it.
        /// Inserting a member shifts every later value: ASM_NAME_MVID is 19 now.
        /// </summary>
        ASM_NAME_PUBLIC_KEY = 0,
        ASM_NAME_PUBLIC_KEY_TOKEN,
        ASM_NAME_HASH_VALUE,
        ASM_NAME_NAME,
        ASM_NAME_MAJOR_VERSION,
        ASM_NAME_MINOR_VERSION,
        ASM_NAME_BUILD_NUMBER,
        ASM_NAME_REVISION_NUMBER,
        ASM_NAME_CULTURE,
        ASM_NAME_PROCESSOR_ID_ARRAY,
        ASM_NAME_OSINFO_ARRAY,
        ASM_NAME_HASH_ALGID,
        ASM_NAME_ALIAS,
        ASM_NAME_CODEBASE_URL,
        ASM_NAME_CODEBASE_LASTMOD,
        ASM_NAME_NULL_PUBLIC_KEY,
        ASM_NAME_NULL_PUBLIC_KEY_TOKEN,
        ASM_NAME_CUSTOM,
        ASM_NAME_NULL_CUSTOM,
        ASM_NAME_MVID,
        /// <summary>
        /// This is 20, equal to the number of members before it.
        /// </summary>
        ASM_NAME_MAX_PARAMS
    }

    /// <summary>
    /// Information about an assembly in the assembly cache
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ASSEMBLY_INFO
    {
        /// <summary>
        /// Sequential layout with the Unicode charset makes marshaling keep this field order and
        /// pass the string as a UTF-16 pointer. Reordering or retyping a field changes the layout
        /// seen by native code.
        /// </summary>
        public uint cbAssemblyInfo;
        public uint dwAssemblyFlags;
        public ulong uliAssemblySizeInKB;
        public string pszCurrentAssemblyPathBuf;
        public uint cchBuf;
    }

    /// <summary>
    /// Only the first two values are explicit, so Maximum is 2, Minimum 3 and Sum 4.
    /// </summary>
    public enum CBChartMeasureAggregates
    {
        Invalid = -1
        ,
        Count = 0
        ,
        Average = 1
        ,
        Maximum
        ,
        Minimum
        ,
        Sum
    }

    /// <summary>
    /// SubCategory is implicitly 1 and Measure 2.
    /// </summary>
    public enum CBChartRoles
    {
        Invalid = -1
        ,
        Category = 0
        ,
        SubCategory
        ,
        Measure
    }

    /// <summary>
    /// INVALID is 0, so an uninitialized payment class reads as INVALID.
    /// </summary>
    public enum CBPaymentClass
    {
        INVALID = 0
        ,
        PAYMENT = 1
        ,
        CREDIT = 2
    }

    /// <summary>
    /// None is 0 and is the default status.
    /// </summary>
    public enum CBPlaidTranStatusType
    {
        None = 0,
        ToReview = 1,
        Matched = 2,
        Excluded = 3,
        Archived = 4
    }

    /// <summary>
    /// Invalid is -1 and numbering starts at 1, so default is an unnamed 0, not Invalid.
    /// </summary>
    public enum CBPlaidTransactionNewStatus
    {
        Invalid = -1,
        UndoExclude = 1,
        Exclude = 2,
        Archive = 3
    }

    /// <summary>
    /// Used as a parameter definition for creating an instance of ASM_NAME
    /// </summary>
    public enum CREATE_ASM_NAME_OBJ_FLAGS
    {
        /// <summary>
        /// The values 1 and 2 are distinct bits, but there is no [Flags]. Their OR, 3, prints as
        /// "3" from ToString.
        /// </summary>
        CANOF_PARSE_DISPLAY_NAME = 0x1
        ,
        CANOF_SET_DEFAULT_VALUES = 0x2
    }

    /// <summary>
    /// The values run without gaps from 0 to 29, and every member has a Description. The trust
    /// kinds from 16 to 21 have Description text that starts with "Trust: ".
    /// </summary>
    public enum CBAccountingTranasctionTypes
    {
        [System.ComponentModel.Description("Journal Entry")]
        JournalEntry = 0
        ,
        [System.ComponentModel.Description("Payment")]
        Payment = 1
        ,
        [System.ComponentModel.Description("Payment Allocation")]
        PaymentAllocation = 2
        ,
        [System.ComponentModel.Description("Tax Allocation")]
        TaxAllocation = 3
        ,
        [System.ComponentModel.Description("Interest Allocation")]
        InterestAllocation = 4
        ,
        [System.ComponentModel.Description("Unallocated Payment")]
        UnallocatedPayment = 5
        ,
        [System.ComponentModel.Description("Unallocated Vendor Bill Payment")]
        UnallocatedBillPayment = 6
        ,
        [System.ComponentModel.Description("Bill Payment")]
        BillPayment = 7
        ,
        [System.ComponentModel.Description("Bill Allocation")]
        BillAllocation = 8
        ,
        [System.ComponentModel.Description("Bill Payment Balance")]
        BillPaymentBalance = 9
        ,
        [System.ComponentModel.Description("Bill Credit Allocation")]
        BillCreditAllocation = 10
        ,
        [System.ComponentModel.Description("Deposit")]
        Deposit = 11
        ,
        [System.ComponentModel.Description("Refund")]
        Refund = 12
        ,
        [System.ComponentModel.Description("Trust To Operating Transfer")]
        TrustToOperatingTransfer = 13
        ,
        [System.ComponentModel.Description("Operating To Trust Transfer")]
        OperatingToTrustTransfer = 14
        ,
        [System.ComponentModel.Description("Trust Transaction")]
        TrustTransaction = 15
        ,
        [System.ComponentModel.Description("Trust: Deposit")]
        TrustDeposit = 16
        ,
        [System.ComponentModel.Description("Trust: Disburse Funds")]
        TrustDisburseFunds = 17
        ,
        [System.ComponentModel.Description("Trust: Refund")]
        TrustRefund = 18
        ,
        [System.ComponentModel.Description("Trust: Transfer")]
        TrustTransfer = 19
        ,
        [System.ComponentModel.Description("Trust: Apply Payment To Invoice")]
        TrustApplyPayment = 20
        ,
        [System.ComponentModel.Description("Trust: Reversal of Apply Payment To Invoice")]
        TrustReverseApplyPayment = 21
        ,
        [System.ComponentModel.Description("Check Line Item")]
        CheckLineItem = 22
        ,
        [System.ComponentModel.Description("Check")]
        Check = 23
        ,
        [System.ComponentModel.Description("Billable Expense")]
        BillableExpense = 24
        ,
        [System.ComponentModel.Description("Multiple")]
        Multiple = 25
        ,
        [System.ComponentModel.Description("Flat Fee Allocation")]
        FlatFeeAllocation = 26
        ,
        [System.ComponentModel.Description("Unallocated Flat Fee Payment")]
        UnallocatedFlatFeePayment = 27
        ,
        [System.ComponentModel.Description("Negative Bill")]
        NegativeBill = 28
        ,
        [System.ComponentModel.Description("Negative Bill Allocation")]
        NegativeBillAllocation = 29
    }

    /// <summary>
    /// After the explicit values, Monthly is 2, Quarterly 3 and Yearly 4. None is -1, so the
    /// default is Daily.
    /// </summary>
    public enum ChartDateFrequency
    {
        None = -1
        ,
        Daily = 0
        ,
        Weekly = 1
        ,
        Monthly
        ,
        Quarterly
        ,
        Yearly
    }

    /// <summary>
    /// Invalid is -1, so the default format is Name.
    /// </summary>
    public enum ColorFormat
    {
        Invalid = -1
        ,
        Name = 0
        ,
        ARGB = 1
        ,
        HEX = 2
        ,
        HEXwithPound = 3
        ,
        ColorObject = 4
    }

    /// <summary>
    /// There is no zero member, so a default ConvFeeApplyOptions prints "0". Both is 0x1 | 0x2 =
    /// 0x3.
    /// </summary>
    [Flags]
    public enum ConvFeeApplyOptions
    {
        BillPayments = 0x1
        ,
        TrustAndRetainerReplenishments = 0x2
        ,
        Both = BillPayments | TrustAndRetainerReplenishments
    }

    /// <summary>
    /// Numbering starts at 1, so 0 names no import type.
    /// </summary>
    public enum CsvImportType
    {
        RateTables = 1
        ,
        ChartOfAccounts = 2
    }

    /// <summary>
    /// Invalid is -1, so the default direction is Last.
    /// </summary>
    public enum CustomDateDirection
    {
        Invalid = -1
        ,
        Last = 0
        ,
        Next = 1
        ,
        LastAndToday = 2
        ,
        NextAndToday = 3
    }
}

namespace MesaSecurity
{
    /// <summary>
    /// Used to determine where to retrieve certain types of data
    /// </summary>
    public enum Store
    {
        /// <summary>
        /// Store lives in the MesaSecurity namespace, not MesaUtilities. Machine is 1 and User is
        /// 2, so default(Store) is an unnamed 0.
        /// </summary>
        Machine = 1,

        User = 2
    }
}
