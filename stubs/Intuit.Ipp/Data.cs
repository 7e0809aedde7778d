// Stand-in for the QuickBooks Online SDK's data types (see README): the entities and their parts
// that the company's data service stores, holding only the fields the plug-in and its scripts use
// (../shared/SDK-SURFACE.md). Every member is a property, because the plug-in reaches them by
// reflection; optional value-type fields carry a <Name>Specified flag, as XmlSerializer expects.
using System;
using System.Xml.Serialization;

namespace Intuit.Ipp.Data
{
    public enum OperationEnum { create, update, delete, query, report, revert, @void }

    // ----- Entities -----

    /// <summary>Base of every entity the service stores.</summary>
    public abstract class IntuitEntity
    {
        /// <summary>
        /// No type in this stub declares an XML namespace, so XmlSerializer reads and writes their
        /// elements unqualified. The SDK's generated data types, unlike these, are bound to the
        /// service's schema namespace.
        /// </summary>
        public string Id { get; set; }
        public string SyncToken { get; set; }
        [XmlAttribute] public bool sparse { get; set; }
        [XmlIgnore] public bool sparseSpecified { get; set; }
    }

    /// <summary>Base of the transactions (Void applies to these only).</summary>
    public abstract class Transaction : IntuitEntity
    {
        public string DocNumber { get; set; }
        [XmlElement(DataType = "date")] public DateTime TxnDate { get; set; }
        [XmlIgnore] public bool TxnDateSpecified { get; set; }
        public string PrivateNote { get; set; }
        [XmlElement("Line")] public Line[] Line { get; set; }
        [XmlElement("LinkedTxn")] public LinkedTxn[] LinkedTxn { get; set; }
        public TxnTaxDetail TxnTaxDetail { get; set; }
        [XmlElement("CustomField")] public CustomField[] CustomField { get; set; }
        public decimal TotalAmt { get; set; }
        [XmlIgnore] public bool TotalAmtSpecified { get; set; }
    }

    /// <summary>Transactions that owe or are owed: their due date and open balance.</summary>
    public abstract class DueTransaction : Transaction
    {
        [XmlElement(DataType = "date")] public DateTime DueDate { get; set; }
        [XmlIgnore] public bool DueDateSpecified { get; set; }
        public decimal Balance { get; set; }
        [XmlIgnore] public bool BalanceSpecified { get; set; }
    }

    /// <summary>Customer-side transactions; the service requires CustomerRef.</summary>
    public abstract class SalesTransaction : DueTransaction
    {
        public ReferenceType CustomerRef { get; set; }
        public MemoRef CustomerMemo { get; set; }
        public PhysicalAddress BillAddr { get; set; }
        public PhysicalAddress ShipAddr { get; set; }
        public EmailAddress BillEmail { get; set; }
        public ReferenceType SalesTermRef { get; set; }
    }

    /// <summary>Vendor-side transactions; the service requires VendorRef.</summary>
    public abstract class PurchaseTransaction : DueTransaction
    {
        public ReferenceType VendorRef { get; set; }
        public ReferenceType APAccountRef { get; set; }
    }

    public class Invoice : SalesTransaction { }
    public class Estimate : SalesTransaction { }
    public class SalesReceipt : SalesTransaction { }
    public class CreditMemo : SalesTransaction { }
    public class Bill : PurchaseTransaction { }
    public class VendorCredit : PurchaseTransaction { }

    public class PurchaseOrder : PurchaseTransaction
    {
        [XmlElement("ShipTo", typeof(ReferenceType))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object AnyIntuitObject { get; set; }
        [XmlIgnore] public ItemChoiceType1 ItemElementName { get; set; }
    }

    public class BillPayment : PurchaseTransaction
    {
        public BillPaymentTypeEnum PayType { get; set; }
        [XmlIgnore] public bool PayTypeSpecified { get; set; }
        [XmlElement("CheckPayment", typeof(BillPaymentCheck))]
        [XmlElement("CreditCardPayment", typeof(BillPaymentCreditCard))]
        public object AnyIntuitObject { get; set; }
        public IntuitAnyType BillPaymentEx { get; set; }
    }

    /// <summary>A customer's payment; the service requires CustomerRef.</summary>
    public class Payment : Transaction
    {
        public ReferenceType CustomerRef { get; set; }
        public ReferenceType PaymentMethodRef { get; set; }
        public ReferenceType DepositToAccountRef { get; set; }
        public decimal UnappliedAmt { get; set; }
        [XmlIgnore] public bool UnappliedAmtSpecified { get; set; }
    }

    public class Purchase : Transaction
    {
        public ReferenceType AccountRef { get; set; }
        public PaymentTypeEnum PaymentType { get; set; }
        [XmlIgnore] public bool PaymentTypeSpecified { get; set; }
        public ReferenceType EntityRef { get; set; }
    }

    public class JournalEntry : Transaction
    {
        public bool Adjustment { get; set; }
        [XmlIgnore] public bool AdjustmentSpecified { get; set; }
    }

    public class TimeActivity : Transaction
    {
        public TimeActivityTypeEnum NameOf { get; set; }
        [XmlIgnore] public bool NameOfSpecified { get; set; }
        [XmlElement("EmployeeRef", typeof(ReferenceType))]
        [XmlElement("VendorRef", typeof(ReferenceType))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object AnyIntuitObject { get; set; }
        [XmlIgnore] public ItemChoiceType5 ItemElementName { get; set; }
        public ReferenceType ItemRef { get; set; }
        public int Hours { get; set; }
        [XmlIgnore] public bool HoursSpecified { get; set; }
        public int Minutes { get; set; }
        [XmlIgnore] public bool MinutesSpecified { get; set; }
        public string Description { get; set; }
        public decimal HourlyRate { get; set; }
        [XmlIgnore] public bool HourlyRateSpecified { get; set; }
    }

    /// <summary>Lists that can be switched off instead of deleted.</summary>
    public abstract class ListEntity : IntuitEntity
    {
        public bool Active { get; set; }
        [XmlIgnore] public bool ActiveSpecified { get; set; }
    }

    /// <summary>Customer, Vendor and Employee: the service names them by DisplayName, or by given and family name.</summary>
    public abstract class NameEntity : ListEntity
    {
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string CompanyName { get; set; }
        public EmailAddress PrimaryEmailAddr { get; set; }
        public TelephoneNumber PrimaryPhone { get; set; }
        public WebSiteAddress WebAddr { get; set; }
        public PhysicalAddress BillAddr { get; set; }
        public decimal Balance { get; set; }
        [XmlIgnore] public bool BalanceSpecified { get; set; }
    }

    public class Customer : NameEntity
    {
        public ReferenceType ParentRef { get; set; }
        public bool Job { get; set; }
        [XmlIgnore] public bool JobSpecified { get; set; }
        public JobInfo JobInfo { get; set; }
        public PhysicalAddress ShipAddr { get; set; }
        [XmlElement("PaymentMethodRef", typeof(ReferenceType))]
        [XmlElement("SalesTermRef", typeof(ReferenceType))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object AnyIntuitObject { get; set; }
        [XmlIgnore] public ItemChoiceType4 ItemElementName { get; set; }
    }

    public class Vendor : NameEntity { }

    public class Employee : NameEntity
    {
        public PhysicalAddress PrimaryAddr { get; set; }
        public string EmployeeNumber { get; set; }
        [XmlElement(DataType = "date")] public DateTime HiredDate { get; set; }
        [XmlIgnore] public bool HiredDateSpecified { get; set; }
    }

    /// <summary>Lists named by Name.</summary>
    public abstract class NamedListEntity : ListEntity
    {
        public string Name { get; set; }
    }

    public class Item : NamedListEntity
    {
        public string Description { get; set; }
        public ItemTypeEnum Type { get; set; }
        [XmlIgnore] public bool TypeSpecified { get; set; }
        public decimal UnitPrice { get; set; }
        [XmlIgnore] public bool UnitPriceSpecified { get; set; }
        public ReferenceType IncomeAccountRef { get; set; }
        public ReferenceType ExpenseAccountRef { get; set; }
        public decimal QtyOnHand { get; set; }
        [XmlIgnore] public bool QtyOnHandSpecified { get; set; }
    }

    public class Account : NamedListEntity
    {
        public AccountTypeEnum AccountType { get; set; }
        [XmlIgnore] public bool AccountTypeSpecified { get; set; }
        public string AccountSubType { get; set; }
        public string Description { get; set; }
        public decimal CurrentBalance { get; set; }
        [XmlIgnore] public bool CurrentBalanceSpecified { get; set; }
    }

    public class Class : NamedListEntity
    {
        public ReferenceType ParentRef { get; set; }
    }

    public class Department : NamedListEntity
    {
        public ReferenceType ParentRef { get; set; }
    }

    public class PaymentMethod : NamedListEntity
    {
        public string Type { get; set; }
    }

    public class TaxCode : NamedListEntity
    {
        public string Description { get; set; }
        public bool Taxable { get; set; }
        [XmlIgnore] public bool TaxableSpecified { get; set; }
    }

    public class TaxRate : NamedListEntity
    {
        public string Description { get; set; }
        public decimal RateValue { get; set; }
        [XmlIgnore] public bool RateValueSpecified { get; set; }
    }

    public class Term : NamedListEntity
    {
        public int DueDays { get; set; }
        [XmlIgnore] public bool DueDaysSpecified { get; set; }
        public decimal DiscountPercent { get; set; }
        [XmlIgnore] public bool DiscountPercentSpecified { get; set; }
    }

    public class Attachable : IntuitEntity
    {
        public string FileName { get; set; }
        public string Note { get; set; }
    }

    public class CompanyInfo : IntuitEntity
    {
        public string CompanyName { get; set; }
        public string LegalName { get; set; }
        public PhysicalAddress CompanyAddr { get; set; }
        public EmailAddress Email { get; set; }
        public TelephoneNumber PrimaryPhone { get; set; }
        public WebSiteAddress WebAddr { get; set; }
    }

    public class Preferences : IntuitEntity
    {
        public TaxPrefs TaxPrefs { get; set; }
    }

    // ----- Parts -----

    public class Line
    {
        public string Id { get; set; }
        public int LineNum { get; set; }
        [XmlIgnore] public bool LineNumSpecified { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        [XmlIgnore] public bool AmountSpecified { get; set; }
        public LineDetailTypeEnum DetailType { get; set; }
        [XmlIgnore] public bool DetailTypeSpecified { get; set; }
        [XmlElement("PaymentLineDetail", typeof(PaymentLineDetail))]
        [XmlElement("DiscountLineDetail", typeof(DiscountLineDetail))]
        [XmlElement("TaxLineDetail", typeof(TaxLineDetail))]
        [XmlElement("SalesItemLineDetail", typeof(SalesItemLineDetail))]
        [XmlElement("DescriptionLineDetail", typeof(DescriptionLineDetail))]
        [XmlElement("ItemBasedExpenseLineDetail", typeof(ItemBasedExpenseLineDetail))]
        [XmlElement("AccountBasedExpenseLineDetail", typeof(AccountBasedExpenseLineDetail))]
        [XmlElement("DepositLineDetail", typeof(DepositLineDetail))]
        [XmlElement("PurchaseOrderItemLineDetail", typeof(PurchaseOrderItemLineDetail))]
        [XmlElement("ItemReceiptLineDetail", typeof(ItemReceiptLineDetail))]
        [XmlElement("JournalEntryLineDetail", typeof(JournalEntryLineDetail))]
        [XmlElement("GroupLineDetail", typeof(GroupLineDetail))]
        [XmlElement("SubTotalLineDetail", typeof(SubTotalLineDetail))]
        public object AnyIntuitObject { get; set; }
        [XmlElement("LinkedTxn")] public LinkedTxn[] LinkedTxn { get; set; }
    }

    public class ReferenceType
    {
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute] public string type { get; set; }
        [XmlText] public string Value { get; set; }
    }

    public class MemoRef
    {
        [XmlText] public string Value { get; set; }
    }

    public class TelephoneNumber { public string FreeFormNumber { get; set; } }
    public class EmailAddress { public string Address { get; set; } }
    public class WebSiteAddress { public string URI { get; set; } }

    public class PhysicalAddress
    {
        public string Line1 { get; set; }
        public string City { get; set; }
        public string CountrySubDivisionCode { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    public class JobInfo
    {
        public string Status { get; set; }
        public string Description { get; set; }
        [XmlElement(DataType = "date")] public DateTime StartDate { get; set; }
        [XmlIgnore] public bool StartDateSpecified { get; set; }
    }

    public class CustomField
    {
        public string DefinitionId { get; set; }
        public string Name { get; set; }
        public CustomFieldTypeEnum Type { get; set; }
        [XmlIgnore] public bool TypeSpecified { get; set; }
        [XmlElement("StringValue", typeof(string))]
        [XmlElement("BooleanValue", typeof(bool))]
        [XmlElement("NumberValue", typeof(decimal))]
        [XmlElement("DateValue", typeof(DateTime))]
        public object AnyIntuitObject { get; set; }
    }

    public class LinkedTxn
    {
        public string TxnId { get; set; }
        public string TxnType { get; set; }
    }

    public class CheckPayment
    {
        public string CheckNum { get; set; }
        public string NameOnAcct { get; set; }
        public string AcctNum { get; set; }
        public string BankName { get; set; }
    }

    public class CreditCardPayment
    {
        public string NameOnAcct { get; set; }
        public string CcTxnId { get; set; }
        public string AuthCode { get; set; }
    }

    public class TxnTaxDetail
    {
        public ReferenceType TxnTaxCodeRef { get; set; }
        public decimal TotalTax { get; set; }
        [XmlIgnore] public bool TotalTaxSpecified { get; set; }
        [XmlElement("TaxLine")] public Line[] TaxLine { get; set; }
    }

    public class BillPaymentCheck { public ReferenceType BankAccountRef { get; set; } }
    public class BillPaymentCreditCard { public ReferenceType CCAccountRef { get; set; } }

    /// <summary>An open extension element; the service keeps it empty.</summary>
    public class IntuitAnyType { }

    public class SalesRep
    {
        [XmlElement("EmployeeRef", typeof(ReferenceType))]
        [XmlElement("VendorRef", typeof(ReferenceType))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object AnyIntuitObject { get; set; }
        [XmlIgnore] public ItemChoiceType2 ItemElementName { get; set; }
    }

    public class TaxPrefs
    {
        [XmlElement("DefaultTaxCodeRef", typeof(ReferenceType))]
        [XmlElement("TaxGroupCodeRef", typeof(ReferenceType))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object AnyIntuitObject { get; set; }
        [XmlIgnore] public ItemChoiceType3 ItemElementName { get; set; }
    }

    public class PriceLevelPerItem
    {
        [XmlElement("FixedAmount", typeof(decimal))]
        [XmlElement("PercentAdjustment", typeof(decimal))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object AnyIntuitObject { get; set; }
        [XmlIgnore] public ItemChoiceType7 ItemElementName { get; set; }
    }

    // ----- Line details -----

    /// <summary>Base of the item line details: the item, its quantity and its price or markup.</summary>
    public abstract class ItemLineDetail
    {
        public ReferenceType ItemRef { get; set; }
        public decimal Qty { get; set; }
        [XmlIgnore] public bool QtySpecified { get; set; }
        public ReferenceType TaxCodeRef { get; set; }
        [XmlElement("UnitPrice", typeof(decimal))]
        [XmlElement("MarkupRatio", typeof(decimal))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object AnyIntuitObject { get; set; }
        [XmlIgnore] public ItemChoiceType ItemElementName { get; set; }
    }

    public class SalesItemLineDetail : ItemLineDetail { }
    public class ItemBasedExpenseLineDetail : ItemLineDetail { }
    public class PurchaseOrderItemLineDetail : ItemLineDetail { }

    public class AccountBasedExpenseLineDetail
    {
        public ReferenceType AccountRef { get; set; }
        public ReferenceType CustomerRef { get; set; }
    }

    public class DepositLineDetail { public ReferenceType AccountRef { get; set; } }
    /// <summary>
    /// Empty in this stub, so a description line's detail elements are dropped when read. The SDK's
    /// DescriptionLineDetail carries a service date and a tax code reference.
    /// </summary>
    public class DescriptionLineDetail { }

    public class DiscountLineDetail
    {
        public bool PercentBased { get; set; }
        [XmlIgnore] public bool PercentBasedSpecified { get; set; }
        public decimal DiscountPercent { get; set; }
        [XmlIgnore] public bool DiscountPercentSpecified { get; set; }
    }

    public class GroupLineDetail { public ReferenceType GroupItemRef { get; set; } }
    public class ItemReceiptLineDetail { }

    public class JournalEntryLineDetail
    {
        public PostingTypeEnum PostingType { get; set; }
        [XmlIgnore] public bool PostingTypeSpecified { get; set; }
        public ReferenceType AccountRef { get; set; }
    }

    public class PaymentLineDetail { }
    public class SubTotalLineDetail { }

    public class TaxLineDetail
    {
        public ReferenceType TaxRateRef { get; set; }
        public decimal TaxPercent { get; set; }
        [XmlIgnore] public bool TaxPercentSpecified { get; set; }
    }

    // ----- Enumerations -----

    public enum LineDetailTypeEnum
    {
        PaymentLineDetail, DiscountLineDetail, TaxLineDetail, SalesItemLineDetail, DescriptionOnly,
        ItemBasedExpenseLineDetail, AccountBasedExpenseLineDetail, DepositLineDetail,
        PurchaseOrderItemLineDetail, ItemReceiptLineDetail, JournalEntryLineDetail, GroupLineDetail,
        SubTotalLineDetail
    }

    public enum CustomFieldTypeEnum { StringType, BooleanType, NumberType, DateType }
    public enum PostingTypeEnum { Debit, Credit }
    public enum PaymentTypeEnum { Cash, Check, CreditCard }
    public enum BillPaymentTypeEnum { Check, CreditCard }
    public enum TimeActivityTypeEnum { Employee, Vendor, Other }

    public enum ItemTypeEnum
    {
        Assembly, FixedAsset, Group, Inventory, NonInventory, OtherCharge, Payment, Service,
        Subtotal, Discount, Tax, TaxGroup
    }

    public enum AccountTypeEnum
    {
        Bank, AccountsReceivable, OtherCurrentAsset, FixedAsset, OtherAsset, AccountsPayable,
        CreditCard, OtherCurrentLiability, LongTermLiability, Equity, Income, CostofGoodsSold,
        Expense, OtherIncome, OtherExpense
    }

    /// <summary>Which element an AnyIntuitObject holds (one enum per owner type).</summary>
    [XmlType(IncludeInSchema = false)] public enum ItemChoiceType { UnitPrice, MarkupRatio }
    [XmlType(IncludeInSchema = false)] public enum ItemChoiceType1 { ShipTo }
    [XmlType(IncludeInSchema = false)] public enum ItemChoiceType2 { EmployeeRef, VendorRef }
    [XmlType(IncludeInSchema = false)] public enum ItemChoiceType3 { DefaultTaxCodeRef, TaxGroupCodeRef }
    [XmlType(IncludeInSchema = false)] public enum ItemChoiceType4 { PaymentMethodRef, SalesTermRef }
    [XmlType(IncludeInSchema = false)] public enum ItemChoiceType5 { EmployeeRef, VendorRef }
    [XmlType(IncludeInSchema = false)] public enum ItemChoiceType7 { FixedAmount, PercentAdjustment }
}
