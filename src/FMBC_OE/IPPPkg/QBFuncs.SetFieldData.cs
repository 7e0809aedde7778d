/*
 * Applies one caller-supplied name/value pair to the request being built for the Intuit IPP data
 * service. When isQuerying is set, the pair sets startPos or maxResults, replaces query, or
 * appends an equality filter to it. Otherwise, reflection finds the property on m_currentEntity,
 * or one level down when the name has the "Parent::Child" form, creating the parent object if it
 * is missing. The string is then converted by the property's type, and the matching ...Specified
 * flag is set when one exists. Failures are recorded through SetError on genError with code -502,
 * -503, -504 or -990 and return false, and op decides which operations may set Id, SparseUpdate
 * and QueryString. Each call ends by pointing m_Request at m_currentEntity, so the entity and op
 * must be in place before fields are set.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Intuit.Ipp.Security;
using Intuit.Ipp.DataService;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.Exception;

using System.Web;

namespace FMBC_OE.IPPPkg
{
    public partial class QBFuncs
    {
        #region <-- Misc Functions -->
        /// <summary>
        /// Returns true when the pair was applied and false after a SetError call records why. In
        /// query mode only a thrown conversion ends the call early. That exception reaches the
        /// caller, because the query branch lies outside the try block below.
        /// </summary>
        public bool RqSetFieldData(String field, String value)
        {
            // Starts true and is cleared only by an error branch. The later Specified step tests
            // it, so every failure path must set it false before that step runs.
            Boolean success = true;

            ClearError();

            // Splits on the literal "::" separator: "BillAddr::City" gives ["BillAddr", "City"],
            // and a plain "Name" gives one part. Only the first two parts are ever read, so
            // "A::B::C" addresses B inside A and ignores C. Only the entity path uses the parts;
            // the query path rewrites the separator itself.
            String[] fieldParts = System.Text.RegularExpressions.Regex.Split(field, "::");
            // value is passed by reference, so every branch below sees the scrubbed string,
            // including query filters and the whole-query replacement.
            ScrubStringForInvalidCharacters(ref value);

            // In query mode nothing is written to the entity. The pair sets paging, replaces the
            // query text or appends a filter to it.
            if (isQuerying)
            {
                // Field names are compared lower-cased throughout, so "QueryString", "querystring"
                // and "QUERYSTRING" name the same control field.
                if (field.ToLower() != "querystring")
                {
                    if (field.ToLower() == "startposition")
                    {
                        // Convert.ToInt32 throws FormatException for text such as "ten" and
                        // OverflowException beyond the Int32 range. No try block surrounds it, so
                        // the exception reaches the caller. A null value gives 0, and "100" gives
                        // 100; maxresults below follows the same rules.
                        this.startPos = Convert.ToInt32(value);
                    }
                    else if (field.ToLower() == "maxresults")
                    {
                        this.maxResults = Convert.ToInt32(value);
                    }
                    else
                    {
                        // Nested names become dotted query paths: "BillAddr::City" turns into
                        // "BillAddr.City" in the filter.
                        field = field.Replace("::", ".");
                        // A backslash is put before each single quote so the value stays inside
                        // its quoted literal: O'Brien becomes O\'Brien. Every value is quoted,
                        // numbers too. Starting from "SELECT * FROM Customer", Name=Acme and then
                        // Active=true give "... WHERE Name = 'Acme' AND Active = 'true'". A null
                        // value passes through, and String.Format writes it as empty text.
                        String quotedValue = (value == null) ? value : value.Replace("'", "\\'");

                        // The first filter adds WHERE and every later one adds AND. The test
                        // ignores letter case, so a query typed with "where" gets AND as well.
                        // The query text is appended, not used as a format string, so braces in
                        // it stay as they are.
                        if (query.IndexOf("WHERE", StringComparison.OrdinalIgnoreCase) < 0)
                            query = query + String.Format(" WHERE {0} = '{1}'", field, quotedValue);
                        else
                        {
                            // A field that already has a condition ("Name = ") adds no second
                            // one; a longer name or a value that contains it ("DisplayName",
                            // 'Name Co') does not count.
                            if (query.Contains(" " + field + " = "))
                            {
                                success = true;
                            }
                            else
                                query = query + String.Format(" AND {0} = '{1}'", field, quotedValue);
                        }
                    }
                }
                else
                {
                    // Replaces any text built so far with the caller's full query, turning "::"
                    // into "." first. Filters set later are appended to this text.
                    value = value.Replace("::", ".");
                    query = value;
                }
            }
            else if (m_currentEntity != null)
            {
                // Uses the runtime type, so reflection sees the concrete entity's properties
                // rather than those of a declared base type.
                Type entityType = m_currentEntity.GetType();

                // Every reflection call and conversion below runs inside this block. Any
                // exception, such as bad number text, an unknown enum name or a null value
                // reaching ToLower, is recorded as -990 with the exception message, and false is
                // returned.
                try
                {
                    //Check if this is a nested data element
                    if (fieldParts.Length > 1)
                    {
                        // Looks up the parent part by exact, case-sensitive public property name,
                        // so "billaddr" does not find BillAddr.
                        PropertyInfo pi = entityType.GetProperty(fieldParts[0]);
                        if (pi == null)
                        {
                            // An unknown parent name falls back to the entity's AnyIntuitObject
                            // choice property, if the type has one. Without it, -502 is recorded,
                            // piType stays null, and the else branch further down records -502
                            // again.
                            pi = entityType.GetProperty("AnyIntuitObject");

                            if (pi == null)
                            {
                                SetError(ref genError, new FMBOError("Invalid field name specified", "SetFieldValue", "Error", -502),
                                    "Error setting field value");
                                success = false;
                            }
                        }

                        // A null piType means no property was found, and it routes control to the
                        // final -502 branch of this nested path.
                        Type piType = (pi == null) ? null : pi.PropertyType;

                        if (piType != null)
                        {
                            // Reads the current nested object so values set by earlier calls are
                            // kept. Setting City and then PostalCode both land on the same
                            // PhysicalAddress instance.
                            Object nestedValue = pi.GetValue(m_currentEntity, null);

                            //Create a new instance of the entity for this property to allow setting a value
                            if (nestedValue == null)
                            {
                                // Only the listed declared types get a real instance, matched by
                                // exact type; any other type gets a plain object.
                                if (piType == typeof(Intuit.Ipp.Data.PhysicalAddress))
                                    nestedValue = new Intuit.Ipp.Data.PhysicalAddress();
                                else if (piType == typeof(Intuit.Ipp.Data.JobInfo))
                                    nestedValue = new Intuit.Ipp.Data.JobInfo();
                                else if (piType == typeof(Intuit.Ipp.Data.CustomField))
                                    nestedValue = new Intuit.Ipp.Data.CustomField();
                                else if (piType == typeof(Intuit.Ipp.Data.CheckPayment))
                                    nestedValue = new Intuit.Ipp.Data.CheckPayment();
                                else if (piType == typeof(Intuit.Ipp.Data.CreditCardPayment))
                                    nestedValue = new Intuit.Ipp.Data.CreditCardPayment();
                                else if (piType == typeof(Intuit.Ipp.Data.Line))
                                    nestedValue = new Intuit.Ipp.Data.Line();
                                else if (piType == typeof(Intuit.Ipp.Data.LinkedTxn))
                                    nestedValue = new Intuit.Ipp.Data.LinkedTxn();
                                else if (piType == typeof(Intuit.Ipp.Data.LinkedTxn[]))
                                {
                                    // A missing LinkedTxn array is created with five slots, and
                                    // only slot 0 holds an object. piType switches to the element
                                    // type, so the child lookup below searches LinkedTxn members
                                    // rather than array members.
                                    nestedValue = new Intuit.Ipp.Data.LinkedTxn[5];
                                    ((Intuit.Ipp.Data.LinkedTxn[])nestedValue)[0] = new Intuit.Ipp.Data.LinkedTxn();
                                    piType = typeof(Intuit.Ipp.Data.LinkedTxn);
                                }
                                else if (piType == typeof(Intuit.Ipp.Data.CustomField[]))
                                {
                                    // Same as the LinkedTxn case, but with three slots; only slot
                                    // 0 holds a CustomField.
                                    nestedValue = new Intuit.Ipp.Data.CustomField[3];
                                    ((Intuit.Ipp.Data.CustomField[])nestedValue)[0] = new Intuit.Ipp.Data.CustomField();
                                    piType = typeof(Intuit.Ipp.Data.CustomField);
                                }
                                else if (piType == typeof(Intuit.Ipp.Data.ReferenceType))
                                    nestedValue = new Intuit.Ipp.Data.ReferenceType();
                                else if (piType == typeof(Intuit.Ipp.Data.MemoRef))
                                    nestedValue = new Intuit.Ipp.Data.MemoRef();
                                else
                                    nestedValue = new object();

                                // The new object is stored on the entity before its member is set.
                                // Because these are reference types, setting the member afterwards
                                // changes the stored instance.
                                pi.SetValue(m_currentEntity, nestedValue, null);
                            }

                            // An array member (LinkedTxn, CustomField) is set through its first
                            // element, whether the array was made above or came with the entity.
                            if (nestedValue is Array)
                            {
                                // Works only on element 0, so repeated calls for the same array
                                // field overwrite that element instead of filling slots 1 and up.
                                // An empty array throws here, and a null slot 0 throws at GetType;
                                // both end as -990.
                                nestedValue = ((Array)nestedValue).GetValue(0);
                                piType = nestedValue.GetType();
                            }

                            // The child part is looked up on the nested type, case-sensitively:
                            // "BillAddr::City" reads City on the address object.
                            PropertyInfo childProp = piType.GetProperty(fieldParts[1]);
                            if (childProp == null)
                            {
                                // Same fallback as for the parent: an unknown child name tries the
                                // nested type's AnyIntuitObject, and -502 is recorded if that is
                                // missing too.
                                childProp = piType.GetProperty("AnyIntuitObject");

                                if (childProp == null)
                                {
                                    SetError(ref genError, new FMBOError("Invalid field name specified", "SetFieldValue", "Error", -502),
                                        "Error setting field value");
                                    success = false;
                                }
                            }

                            if (childProp == null)
                            {
                                // The error is set above; nothing is written.
                            }
                            else if (childProp.PropertyType == typeof(String))
                            {
                                // "Id" names the stored entity for update, delete, void and query.
                                // For create and other operations it is rejected with -503.
                                if (fieldParts[1].ToLower() == "id" && op != OperationEnum.update && op != OperationEnum.delete && op != OperationEnum.@void && op != OperationEnum.query)
                                {
                                    SetError(ref genError, new FMBOError("\"Id\" field can only be set for Update, Delete, Void or Query operations", "SetFieldValue", "Error", -503),
                                        "Error setting field value");
                                    success = false;
                                }
                                else
                                    childProp.SetValue(nestedValue, value, null);
                            }
                            else if (childProp.PropertyType == typeof(Boolean))
                            {
                                Boolean val = false;
                                // Only "true", in any letter case, gives true. "yes", "1" or "on"
                                // give false rather than an error.
                                if (value.ToLower() == "true") val = true;
                                childProp.SetValue(nestedValue, val, null);
                            }
                            else if (childProp.PropertyType == typeof(Decimal))
                            {
                                // Convert.To* parses with the current culture, so "1,5" and "1.5"
                                // read differently from machine to machine. A null value yields 0,
                                // and non-numeric text throws into the -990 handler. Types are
                                // matched exactly, so a nullable property such as decimal? skips
                                // these branches and, not being an enum, ends in -502.
                                childProp.SetValue(nestedValue, Convert.ToDecimal(value), null);
                            }
                            else if (childProp.PropertyType == typeof(Int32))
                            {
                                childProp.SetValue(nestedValue, Convert.ToInt32(value), null);
                            }
                            else if (childProp.PropertyType == typeof(Int64))
                            {
                                childProp.SetValue(nestedValue, Convert.ToInt64(value), null);
                            }
                            else if (childProp.PropertyType == typeof(Single))
                            {
                                childProp.SetValue(nestedValue, Convert.ToSingle(value), null);
                            }
                            else if (childProp.PropertyType == typeof(Double))
                            {
                                childProp.SetValue(nestedValue, Convert.ToDouble(value), null);
                            }
                            else if (childProp.Name.Contains("AnyIntuitObject"))
                            {
                                // Taken when the found property's name contains AnyIntuitObject,
                                // as after the fallback above. The value goes into the choice
                                // property, and the enum member named by fieldParts[1] goes into
                                // ItemElementName to say which choice it holds. The loaded
                                // entity's type, not the nested object's type, picks both the enum
                                // type and whether the value is wrapped in a ReferenceType or
                                // converted to Decimal.
                                Object elementName = null;
                                if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.Customer))
                                {
                                    ReferenceType tempRefType = new ReferenceType();
                                    tempRefType.Value = value;
                                    childProp.SetValue(nestedValue, tempRefType, null);

                                    // Enum.Parse is case-sensitive and throws on a name that is
                                    // not a member, including one that differs only in case; that
                                    // lands in the -990 handler.
                                    elementName = (ItemChoiceType4)Enum.Parse(typeof(ItemChoiceType4), fieldParts[1]);
                                }
                                else if (m_currentEntity.GetType().BaseType == typeof(Intuit.Ipp.Data.ItemLineDetail))
                                {
                                    // The test above compares the entity's base type, so it
                                    // matches a class derived directly from ItemLineDetail, not
                                    // ItemLineDetail itself. The value is stored as a Decimal, so
                                    // it must be numeric.
                                    childProp.SetValue(nestedValue, Convert.ToDecimal(value), null);

                                    elementName = (ItemChoiceType)Enum.Parse(typeof(ItemChoiceType), fieldParts[1]);
                                }
                                else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.PriceLevelPerItem))
                                {
                                    childProp.SetValue(nestedValue, Convert.ToDecimal(value), null);

                                    elementName = (ItemChoiceType7)Enum.Parse(typeof(ItemChoiceType7), fieldParts[1]);
                                }
                                else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.PurchaseOrder))
                                {
                                    ReferenceType tempRefType = new ReferenceType();
                                    tempRefType.Value = value;

                                    childProp.SetValue(nestedValue, tempRefType, null);
                                    elementName = (ItemChoiceType1)Enum.Parse(typeof(ItemChoiceType1), fieldParts[1]);
                                }
                                else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.SalesRep))
                                {
                                    ReferenceType tempRefType = new ReferenceType();
                                    tempRefType.Value = value;

                                    childProp.SetValue(nestedValue, tempRefType, null);
                                    elementName = (ItemChoiceType2)Enum.Parse(typeof(ItemChoiceType2), fieldParts[1]);
                                }
                                else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.TaxPrefs))
                                {
                                    ReferenceType tempRefType = new ReferenceType();
                                    tempRefType.Value = value;

                                    childProp.SetValue(nestedValue, tempRefType, null);
                                    elementName = (ItemChoiceType3)Enum.Parse(typeof(ItemChoiceType3), fieldParts[1]);
                                }
                                else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.TimeActivity))
                                {
                                    ReferenceType tempRefType = new ReferenceType();
                                    tempRefType.Value = value;

                                    childProp.SetValue(nestedValue, tempRefType, null);
                                    elementName = (ItemChoiceType5)Enum.Parse(typeof(ItemChoiceType5), fieldParts[1]);
                                }

                                //Since we're using custom fields to store multiple items some special handling is required
                                if (nestedValue.GetType() == typeof(Intuit.Ipp.Data.CustomField))
                                {
                                    // A CustomField nested object takes the raw string in its
                                    // choice property, replacing whatever the branch above stored,
                                    // and its ItemElementName is not written.
                                    childProp.SetValue(nestedValue, value, null);
                                }
                                else
                                {
                                    // Looked up on piType, the nested object's type, so the choice
                                    // name is stored next to the value it describes.
                                    PropertyInfo elementNameProp = piType.GetProperty("ItemElementName");
                                    elementNameProp.SetValue(nestedValue, elementName, null);
                                }
                            }
                            else if (childProp.PropertyType == typeof(Intuit.Ipp.Data.TelephoneNumber))
                            {
                                // Any existing TelephoneNumber is reused, so only FreeFormNumber
                                // changes and its other members stay as they were. Email (Address)
                                // and web site (URI) below follow the same pattern.
                                Intuit.Ipp.Data.TelephoneNumber tn = (Intuit.Ipp.Data.TelephoneNumber)childProp.GetValue(nestedValue, null);
                                if (tn == null)
                                    tn = new Intuit.Ipp.Data.TelephoneNumber();

                                tn.FreeFormNumber = value;

                                childProp.SetValue(nestedValue, tn, null);
                            }
                            else if (childProp.PropertyType == typeof(Intuit.Ipp.Data.EmailAddress))
                            {
                                Intuit.Ipp.Data.EmailAddress ea = (Intuit.Ipp.Data.EmailAddress)childProp.GetValue(nestedValue, null);
                                if (ea == null)
                                    ea = new Intuit.Ipp.Data.EmailAddress();

                                ea.Address = value;

                                childProp.SetValue(nestedValue, ea, null);

                            }
                            else if (childProp.PropertyType == typeof(Intuit.Ipp.Data.WebSiteAddress))
                            {
                                Intuit.Ipp.Data.WebSiteAddress wa = (Intuit.Ipp.Data.WebSiteAddress)childProp.GetValue(nestedValue, null);
                                if (wa == null)
                                    wa = new Intuit.Ipp.Data.WebSiteAddress();

                                wa.URI = value;

                                childProp.SetValue(nestedValue, wa, null);
                            }
                            else if (childProp.PropertyType == typeof(Intuit.Ipp.Data.ReferenceType))
                            {
                                Intuit.Ipp.Data.ReferenceType rt = (Intuit.Ipp.Data.ReferenceType)childProp.GetValue(nestedValue, null);
                                if (rt == null)
                                    rt = new Intuit.Ipp.Data.ReferenceType();

                                // Reuses any existing reference and picks one member by the child
                                // name in any letter case: value, type or name. Any other name
                                // writes the reference back unchanged, or a new empty one if none
                                // was set.
                                if (fieldParts[1].ToLower() == "value")
                                    rt.Value = value;
                                else if (fieldParts[1].ToLower() == "type")
                                    rt.type = value;
                                else if (fieldParts[1].ToLower() == "name")
                                    rt.name = value;

                                childProp.SetValue(nestedValue, rt, null);
                            }
                            else if (childProp.PropertyType == typeof(Intuit.Ipp.Data.MemoRef))
                            {
                                Intuit.Ipp.Data.MemoRef mr = (Intuit.Ipp.Data.MemoRef)childProp.GetValue(nestedValue, null);
                                if (mr == null)
                                    mr = new Intuit.Ipp.Data.MemoRef();

                                mr.Value = value;

                                childProp.SetValue(nestedValue, mr, null);
                            }
                            else if (childProp.PropertyType == typeof(DateTime))
                            {
                                // Convert.ToDateTime reads day and month order from the current
                                // culture; a null value gives DateTime.MinValue.
                                childProp.SetValue(nestedValue, Convert.ToDateTime(value), null);
                            }
                            else
                            {
                                // Any other property type is accepted only if it is an enum.
                                // Anything else, including nested objects not handled above, gives
                                // -502.
                                if (childProp.PropertyType.IsEnum)
                                {
                                    try
                                    {
                                        // Enum.Parse accepts a case-sensitive member name or a
                                        // number. On a first failure, the parse is retried with
                                        // every space removed, so "Net 30" matches a member Net30.
                                        // A second failure throws out of the catch and becomes
                                        // -990.
                                        childProp.SetValue(nestedValue, Enum.Parse(childProp.PropertyType, value), null);
                                    }
                                    catch
                                    {
                                        childProp.SetValue(nestedValue, Enum.Parse(childProp.PropertyType, value.Replace(" ", "")), null);
                                    }
                                }
                                else
                                {
                                    SetError(ref genError, new FMBOError("Invalid field name specified", "SetFieldValue", "Error", -502),
                                        "Error setting field value");
                                    success = false;
                                }
                            }

                            // if no error then mark the element Specified property to true
                            if (success)
                            {
                                // Generated data classes pair optional value members with a
                                // Boolean "...Specified" member, used in XML serialization to mark
                                // the value as present; Balance pairs with BalanceSpecified. The
                                // flag is looked up on piType, which for arrays is the element
                                // type, and it is skipped when the type has no such member.
                                PropertyInfo specifiedProp = piType.GetProperty(fieldParts[1] + "Specified");
                                if (specifiedProp != null)
                                {
                                    specifiedProp.SetValue(nestedValue, true, null);
                                }
                            }
                        }
                        else
                        {
                            // Reached when neither the parent name nor AnyIntuitObject resolved.
                            // -502 may already have been recorded just above, and it is recorded
                            // again here.
                            SetError(ref genError, new FMBOError("Invalid field name specified", "SetFieldValue", "Error", -502),
                                "Error setting field value");
                            success = false;
                        }
                    }
                    else
                    {
                        // A one-part field first checks the two control names, which are never
                        // looked up as entity properties.
                        if (field.ToLower() == "sparseupdate")
                        {
                            if (op == OperationEnum.update)
                            {
                                // Only the exact lower-case text "true" enables it; "True" or
                                // "TRUE" set it false, unlike Boolean properties, which ignore
                                // case.
                                SparseUpdate = value == "true";
                            }
                            else
                            {
                                SetError(ref genError, new FMBOError("\"SparseUpdate\" field can only be set for the Update operation", "SetFieldValue", "Error", -503),
                                    "Error setting field value");
                                success = false;
                            }
                        }
                        else if (field.ToLower() == "querystring")
                        {
                            if (op == OperationEnum.query)
                            {
                                // Unlike the query-mode branch, the text is stored as given, with
                                // no "::" to "." rewriting, and only while op is query.
                                query = value;
                            }
                            else
                            {
                                SetError(ref genError, new FMBOError("\"QueryString\" field can only be set for the Query/Read operation", "SetFieldValue", "Error", -503),
                                    "Error setting field value");
                                success = false;
                            }
                        }
                        else
                        {
                            // Case-sensitive lookup on the entity itself, with the same
                            // AnyIntuitObject fallback and -502 rule as the nested path.
                            PropertyInfo pi = entityType.GetProperty(field);
                            if (pi == null)
                            {
                                pi = entityType.GetProperty("AnyIntuitObject");

                                if (pi == null)
                                {
                                    SetError(ref genError, new FMBOError("Invalid field name specified", "SetFieldValue", "Error", -502),
                                        "Error setting field value");
                                    success = false;
                                }
                            }

                            Type piType = (pi == null) ? null : pi.PropertyType;

                            if (piType != null)
                            {
                                // The conversions below mirror the nested path but write straight
                                // to m_currentEntity, so the same culture, null and exact-type
                                // rules apply.
                                if (pi.PropertyType == typeof(String))
                                {
                                    // Same Id rule as for nested fields: only update, delete, void
                                    // and query accept it.
                                    if (field.ToLower() == "id" && op != OperationEnum.update && op != OperationEnum.delete && op != OperationEnum.@void && op != OperationEnum.query)
                                    {
                                        SetError(ref genError, new FMBOError("\"Id\" field can only be set for Update, Delete, Void or Query operations", "SetFieldValue", "Error", -503),
                                            "Error setting field value");
                                        success = false;
                                    }
                                    else
                                        pi.SetValue(m_currentEntity, value, null);
                                }
                                else if (pi.PropertyType == typeof(Boolean))
                                {
                                    Boolean val = false;
                                    if (value.ToLower() == "true") val = true;
                                    pi.SetValue(m_currentEntity, val, null);
                                }
                                else if (pi.PropertyType == typeof(Decimal))
                                {
                                    pi.SetValue(m_currentEntity, Convert.ToDecimal(value), null);
                                }
                                else if (pi.PropertyType == typeof(Int32))
                                {
                                    pi.SetValue(m_currentEntity, Convert.ToInt32(value), null);
                                }
                                else if (pi.PropertyType == typeof(Int64))
                                {
                                    pi.SetValue(m_currentEntity, Convert.ToInt64(value), null);
                                }
                                else if (pi.PropertyType == typeof(Single))
                                {
                                    pi.SetValue(m_currentEntity, Convert.ToSingle(value), null);
                                }
                                else if (pi.PropertyType == typeof(Double))
                                {
                                    pi.SetValue(m_currentEntity, Convert.ToDouble(value), null);
                                }
                                else if (pi.Name.Contains("AnyIntuitObject"))
                                {
                                    // Same choice handling as the nested path, except that the
                                    // whole field name is parsed as the enum member.
                                    Object elementName = null;
                                    if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.Customer))
                                    {
                                        ReferenceType tempRefType = new ReferenceType();
                                        tempRefType.Value = value;
                                        pi.SetValue(m_currentEntity, tempRefType, null);

                                        elementName = (ItemChoiceType4)Enum.Parse(typeof(ItemChoiceType4), field);
                                    }
                                    else if (m_currentEntity.GetType().BaseType == typeof(Intuit.Ipp.Data.ItemLineDetail))
                                    {
                                        pi.SetValue(m_currentEntity, Convert.ToDecimal(value), null);

                                        elementName = (ItemChoiceType)Enum.Parse(typeof(ItemChoiceType), field);
                                    }
                                    else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.PriceLevelPerItem))
                                    {
                                        pi.SetValue(m_currentEntity, Convert.ToDecimal(value), null);

                                        elementName = (ItemChoiceType7)Enum.Parse(typeof(ItemChoiceType7), field);
                                    }
                                    else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.PurchaseOrder))
                                    {
                                        ReferenceType tempRefType = new ReferenceType();
                                        tempRefType.Value = value;

                                        pi.SetValue(m_currentEntity, tempRefType, null);
                                        elementName = (ItemChoiceType1)Enum.Parse(typeof(ItemChoiceType1), field);
                                    }
                                    else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.SalesRep))
                                    {
                                        ReferenceType tempRefType = new ReferenceType();
                                        tempRefType.Value = value;

                                        pi.SetValue(m_currentEntity, tempRefType, null);
                                        elementName = (ItemChoiceType2)Enum.Parse(typeof(ItemChoiceType2), field);
                                    }
                                    else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.TaxPrefs))
                                    {
                                        ReferenceType tempRefType = new ReferenceType();
                                        tempRefType.Value = value;

                                        pi.SetValue(m_currentEntity, tempRefType, null);
                                        elementName = (ItemChoiceType3)Enum.Parse(typeof(ItemChoiceType3), field);
                                    }
                                    else if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.TimeActivity))
                                    {
                                        ReferenceType tempRefType = new ReferenceType();
                                        tempRefType.Value = value;

                                        pi.SetValue(m_currentEntity, tempRefType, null);
                                        elementName = (ItemChoiceType5)Enum.Parse(typeof(ItemChoiceType5), field);
                                    }

                                    //Since we're using custom fields to store multiple items some special handling is required
                                    if (m_currentEntity.GetType() == typeof(Intuit.Ipp.Data.CustomField))
                                    {
                                        // Here the CustomField test looks at the loaded entity
                                        // itself, so the raw string replaces the value set above
                                        // only when the entity is a CustomField.
                                        pi.SetValue(m_currentEntity, value, null);
                                    }
                                    else
                                    {
                                        // ItemElementName is looked up on the entity type. For an
                                        // entity type that none of the branches above lists, the
                                        // choice property is left as it was, and elementName is
                                        // still null when it is written here.
                                        PropertyInfo elementNameProp = entityType.GetProperty("ItemElementName");
                                        elementNameProp.SetValue(m_currentEntity, elementName, null);
                                    }
                                }
                                else if (pi.PropertyType == typeof(Intuit.Ipp.Data.TelephoneNumber))
                                {
                                    Intuit.Ipp.Data.TelephoneNumber tn = (Intuit.Ipp.Data.TelephoneNumber)pi.GetValue(m_currentEntity, null);
                                    if (tn == null)
                                        tn = new Intuit.Ipp.Data.TelephoneNumber();

                                    tn.FreeFormNumber = value;

                                    pi.SetValue(m_currentEntity, tn, null);
                                }
                                else if (pi.PropertyType == typeof(Intuit.Ipp.Data.EmailAddress))
                                {
                                    Intuit.Ipp.Data.EmailAddress ea = (Intuit.Ipp.Data.EmailAddress)pi.GetValue(m_currentEntity, null);
                                    if (ea == null)
                                        ea = new Intuit.Ipp.Data.EmailAddress();

                                    ea.Address = value;

                                    pi.SetValue(m_currentEntity, ea, null);

                                }
                                else if (pi.PropertyType == typeof(Intuit.Ipp.Data.WebSiteAddress))
                                {
                                    Intuit.Ipp.Data.WebSiteAddress wa = (Intuit.Ipp.Data.WebSiteAddress)pi.GetValue(m_currentEntity, null);
                                    if (wa == null)
                                        wa = new Intuit.Ipp.Data.WebSiteAddress();

                                    wa.URI = value;

                                    pi.SetValue(m_currentEntity, wa, null);
                                }
                                else if (pi.PropertyType == typeof(Intuit.Ipp.Data.ReferenceType))
                                {
                                    Intuit.Ipp.Data.ReferenceType rt = (Intuit.Ipp.Data.ReferenceType)pi.GetValue(m_currentEntity, null);
                                    if (rt == null)
                                        rt = new Intuit.Ipp.Data.ReferenceType();

                                    // The member is chosen by the whole field name in any letter
                                    // case; any other name stores the reference back unchanged.
                                    if (field.ToLower() == "type")
                                        rt.type = value;
                                    else if (field.ToLower() == "value")
                                        rt.Value = value;
                                    else if (field.ToLower() == "name")
                                        rt.name = value;

                                    pi.SetValue(m_currentEntity, rt, null);
                                }
                                else if (pi.PropertyType == typeof(Intuit.Ipp.Data.MemoRef))
                                {
                                    Intuit.Ipp.Data.MemoRef mr = (Intuit.Ipp.Data.MemoRef)pi.GetValue(m_currentEntity, null);
                                    if (mr == null)
                                        mr = new Intuit.Ipp.Data.MemoRef();

                                    mr.Value = value;

                                    pi.SetValue(m_currentEntity, mr, null);
                                }
                                else if (pi.PropertyType == typeof(DateTime))
                                {
                                    pi.SetValue(m_currentEntity, Convert.ToDateTime(value), null);
                                }
                                else
                                {
                                    if (pi.PropertyType.IsEnum)
                                    {
                                        try
                                        {
                                            pi.SetValue(m_currentEntity, Enum.Parse(pi.PropertyType, value), null);
                                        }
                                        catch
                                        {
                                            pi.SetValue(m_currentEntity, Enum.Parse(pi.PropertyType, value.Replace(" ", "")), null);
                                        }
                                    }
                                    else
                                    {
                                        SetError(ref genError, new FMBOError("Invalid field name specified", "SetFieldValue", "Error", -502),
                                            "Error setting field value");
                                        success = false;
                                    }
                                }

                                // if no error then mark the element Specified property to true
                                if (success)
                                {
                                    // Runs only when no error was recorded in this call. A failed
                                    // conversion never reaches here, because it throws straight to
                                    // the handler.
                                    PropertyInfo specifiedProp = entityType.GetProperty(field + "Specified");
                                    if (specifiedProp != null)
                                    {
                                        specifiedProp.SetValue(m_currentEntity, true, null);
                                    }
                                }
                            }
                            else
                            {
                                SetError(ref genError, new FMBOError("Invalid field name specified", "SetFieldValue", "Error", -502),
                                    "Error setting field value");
                                success = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // ex.Source becomes the error's source field, so it names the assembly that
                    // threw rather than SetFieldValue, as the other errors do.
                    SetError(ref genError, new FMBOError(ex.Message, ex.Source, "Exception", -990), "Error setting the field data");
                    success = false;
                }
            }
            else
            {
                // Outside query mode an entity must be loaded first. With none loaded, nothing is
                // changed and -504 is returned.
                SetError(ref genError, new FMBOError("No object loaded that can be modified", "SetFieldValue", "Error", -504),
                    "Error setting field value");
                success = false;
            }

            // Runs on every path, including query mode and failures, so the request always points
            // at the current entity, or at null when none is loaded.
            m_Request = m_currentEntity;

            GC.Collect();

            // A query filter that was skipped because the field already had a condition still
            // returns true.
            return success;
        }
        #endregion
    }
}
