/*
 * Carries out one create, delete, update, query or void call against the Intuit IPP data service
 * for one entity type, chosen by which method is called and by the shared op field. Each method
 * reads its input from m_currentEntity, sends it through dService or through a QueryService built
 * on context, and writes the service's reply back into m_currentEntity. The caller must set op and
 * either the entity or the query text before the call, and read m_currentEntity afterwards. Query
 * results are also appended to the shared m_RsEntities list, and the first entry in that list
 * becomes the current entity. A false return means a warning or error was recorded in genError
 * through SetError, while exceptions from the service reach the caller unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Intuit.Ipp.Exception;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.LinqExtender;
using Intuit.Ipp.Security;
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.Core;
using System.Xml.Serialization;
using System.Web;


namespace FMBC_OE.IPPPkg
{
	public partial class QBFuncs
	{
		#region Execute Functions

		/// <summary>
		/// Runs op for the Payment held in m_currentEntity and returns true when the service gave
		/// back a usable result; for a query it also fills m_RsEntities.
		/// </summary>
		private bool ExecutePaymentOp()
		{
			bool Result = true;
			try
			{
				// A value of op outside these five cases leaves m_currentEntity untouched, so the
				// null check after the switch decides the result from whatever the caller had
				// stored.
				switch (op)
				{
					case OperationEnum.create:
						// The cast throws InvalidCastException if m_currentEntity is not a
						// Payment; that exception leaves through the rethrow below, and genError
						// is not set.
						m_currentEntity = dService.Add<Payment>((Payment)m_currentEntity);
						break;
					case OperationEnum.delete:
						m_currentEntity = dService.Delete<Payment>((Payment)m_currentEntity);
						break;
					// Both sparse and its specified flag are taken from SparseUpdate, so the flag
					// and the value always agree on the entity sent to the service.
					case OperationEnum.update:
						((Payment)m_currentEntity).sparse = SparseUpdate;
						((Payment)m_currentEntity).sparseSpecified = SparseUpdate;
						m_currentEntity = dService.Update<Payment>((Payment)m_currentEntity);
						break;
					case OperationEnum.query:
						// A new QueryService is built from context for each query. The query text
						// comes from the shared query field, not from m_currentEntity, whose old
						// value is simply overwritten.
						QueryService<Payment> QSPay = new QueryService<Payment>(context);
						// A negative maxResults asks for every record: it is replaced by the count
						// that QSPay.Count() returns, and the caps below then limit that count.
						if (this.maxResults < 0)
						{
							this.maxResults = QSPay.Count();
						}
						// Zero and anything above 500 both become 500, so the limit always ends
						// between 1 and 500. For example, 750 becomes 500, 20 stays 20, and a
						// count of 0 from the step above also becomes 500.
						if (this.maxResults == 0)
						{
							this.maxResults = 500;
						}
						else if (this.maxResults > 500)
						{
							this.maxResults = 500;
						}
						// The limit clause is added only when the text lacks the max keyword, and
						// it is written back into query. A repeat call with the same query text
						// therefore keeps the first limit, even if maxResults has changed since.
						if (!(query.Contains(max)))
						{
							query = query + string.Format(" {0}", max);
							query = query + string.Format(" {0}", this.maxResults.ToString());
						}
						// The returned collection replaces the entity in m_currentEntity; it is
						// unpacked into single Payment objects further down.
						m_currentEntity = QSPay.ExecuteIdsQuery(query, QueryOperationType.query);
						break;
					// Void has its own service call, but its reply goes through the same null test
					// as create, delete and update.
					case OperationEnum.@void:
						m_currentEntity = dService.Void<Payment>((Payment)m_currentEntity);
						break;
				}
				// Queries and writes report failure differently. An empty query gives an
				// informational warning with code 1, while a null reply to a write gives an error
				// with code -510.
				if (op == OperationEnum.query)
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
						Result = false;
					}
					else
					{
						Result = true;
						// The test compares exact runtime types. A result of any other type skips
						// the unpacking, stays in m_currentEntity, and Result stays true.
						if (m_currentEntity.GetType() == typeof(ReadOnlyCollection<Payment>))
						{
							// Entries are appended after whatever m_RsEntities already holds;
							// nothing in this method clears the list.
							foreach (Payment ent in ((ReadOnlyCollection<Payment>)m_currentEntity))
							{
								m_RsEntities.Add(ent);
							}
							// The emptiness test counts the whole list, so it also sees entries
							// left from earlier calls, not only this query's.
							if (m_RsEntities.Count == 0)
							{
								m_currentEntity = null;
								SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
								Result = false;
							}
							else
							{
								// Element 0 of the list becomes the current entity, so a caller
								// that reads one record gets the first one listed, while
								// m_RsEntities keeps them all.
								m_currentEntity = m_RsEntities[0];
							}
						}
					}
				}
				else
				{
					if (m_currentEntity == null)
					{
						// A write that returns null is logged as an execution error with code
						// -510, and the method returns false.
						SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
						Result = false;
					}
				}
			}
			catch 
			{
				// The bare throw keeps the original stack trace. No error goes into genError on
				// this path, so callers must handle exceptions as well as a false return.
				throw;
			}
			 
			// True unless one of the branches above recorded a warning or an error in genError.
			return Result;
		}

		/// <summary>
		/// Applies op to the Purchase in m_currentEntity, using the same steps and error codes as
		/// the Payment version.
		/// </summary>
		private bool ExecutePurchaseOp()
		{
			bool Result = true;
			try
			{
				switch (op)
				{
					case OperationEnum.create:
						m_currentEntity = dService.Add<Purchase>((Purchase)m_currentEntity);
						break;
					case OperationEnum.delete:
						m_currentEntity = dService.Delete<Purchase>((Purchase)m_currentEntity);
						break;
					case OperationEnum.update:
						((Purchase)m_currentEntity).sparse = SparseUpdate;
						((Purchase)m_currentEntity).sparseSpecified = SparseUpdate;
						m_currentEntity = dService.Update<Purchase>((Purchase)m_currentEntity);
						break;
					case OperationEnum.query:
						QueryService<Purchase> QSPch = new QueryService<Purchase>(context);
						// Worked case: with maxResults at -1 and a Count of 1200 purchases, the
						// field becomes 1200, and the cap below lowers it to 500.
						if (this.maxResults < 0)
						{
							this.maxResults = QSPch.Count();
						}
						if (this.maxResults == 0)
						{
							this.maxResults = 500;
						}
						else if (this.maxResults > 500)
						{
							this.maxResults = 500;
						}
						// If the caller's text already names the max keyword, the adjusted
						// maxResults is still stored in the field but never reaches the query.
						if (!(query.Contains(max)))
						{
							query = query + string.Format(" {0}", max);
							query = query + string.Format(" {0}", this.maxResults.ToString());
						}
						m_currentEntity = QSPch.ExecuteIdsQuery(query, QueryOperationType.query);
						break;
					case OperationEnum.@void:
						m_currentEntity = dService.Void<Purchase>((Purchase)m_currentEntity);
						break;
				}
				if (op == OperationEnum.query)
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
						Result = false;
					}
					else
					{
						Result = true;
						// Only a ReadOnlyCollection of Purchase is unpacked here; m_RsEntities
						// receives each purchase in the order the service returned them.
						if (m_currentEntity.GetType() == typeof(ReadOnlyCollection<Purchase>))
						{
							foreach (Purchase ent in ((ReadOnlyCollection<Purchase>)m_currentEntity))
							{
								m_RsEntities.Add(ent);
							}
							if (m_RsEntities.Count == 0)
							{
								m_currentEntity = null;
								SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
								Result = false;
							}
							else
							{
								m_currentEntity = m_RsEntities[0];
							}
						}
					}
				}
				else
				{
					if (m_currentEntity == null)
					{
						// The error source label is shared by every method in this file, so
						// genError alone does not tell which entity type failed.
						SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
						Result = false;
					}
				}
			}
			catch 
			{
				throw;
			}

			return Result;
		}

		/// <summary>
		/// Applies op to the PurchaseOrder in m_currentEntity; its query branch builds the same
		/// limit clause as the other methods.
		/// </summary>
		private bool ExecutePurchaseOrderOp()
		{
			bool Result = true;
			try
			{
				switch (op)
				{
					case OperationEnum.create:
						m_currentEntity = dService.Add<PurchaseOrder>((PurchaseOrder)m_currentEntity);
						break;
					case OperationEnum.delete:
						m_currentEntity = dService.Delete<PurchaseOrder>((PurchaseOrder)m_currentEntity);
						break;
					case OperationEnum.update:
						((PurchaseOrder)m_currentEntity).sparse = SparseUpdate;
						((PurchaseOrder)m_currentEntity).sparseSpecified = SparseUpdate;
						m_currentEntity = dService.Update<PurchaseOrder>((PurchaseOrder)m_currentEntity);
						break;
					case OperationEnum.query:
						QueryService<PurchaseOrder> QSPo = new QueryService<PurchaseOrder>(context);
						// Worked case: with maxResults at -1 and a Count of 0, the field becomes
						// 0, and the next check turns it into 500.
						if (this.maxResults < 0)
						{
							this.maxResults = QSPo.Count();
						}
						if (this.maxResults == 0)
						{
							this.maxResults = 500;
						}
						else if (this.maxResults > 500)
						{
							this.maxResults = 500;
						}
						// Because the clause is appended with a leading space, the query text must
						// end where a limit may legally follow.
						if (!(query.Contains(max)))
						{
							query = query + string.Format(" {0}", max);
							query = query + string.Format(" {0}", this.maxResults.ToString());
						}
						m_currentEntity = QSPo.ExecuteIdsQuery(query, QueryOperationType.query);
						break;
					case OperationEnum.@void:
						m_currentEntity = dService.Void<PurchaseOrder>((PurchaseOrder)m_currentEntity);
						break;
				}
				if (op == OperationEnum.query)
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
						Result = false;
					}
					else
					{
						Result = true;
						if (m_currentEntity.GetType() == typeof(ReadOnlyCollection<PurchaseOrder>))
						{
							foreach (PurchaseOrder ent in ((ReadOnlyCollection<PurchaseOrder>)m_currentEntity))
							{
								m_RsEntities.Add(ent);
							}
							if (m_RsEntities.Count == 0)
							{
								// The current entity is cleared before the warning, so a caller
								// never sees the collection object after an empty result.
								m_currentEntity = null;
								SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
								Result = false;
							}
							else
							{
								m_currentEntity = m_RsEntities[0];
							}
						}
					}
				}
				else
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
						Result = false;
					}
				}
			}
			catch
			{
				throw;
			}

			return Result;
		}

		/// <summary>
		/// Applies op to the SalesReceipt in m_currentEntity and reports the result through Result
		/// and genError like the methods above.
		/// </summary>
		private bool ExecuteSalesReceiptOp()
		{
			bool Result = true;
			try
			{
				switch (op)
				{
					case OperationEnum.create:
						m_currentEntity = dService.Add<SalesReceipt>((SalesReceipt)m_currentEntity);
						break;
					case OperationEnum.delete:
						m_currentEntity = dService.Delete<SalesReceipt>((SalesReceipt)m_currentEntity);
						break;
					case OperationEnum.update:
						((SalesReceipt)m_currentEntity).sparse = SparseUpdate;
						((SalesReceipt)m_currentEntity).sparseSpecified = SparseUpdate;
						m_currentEntity = dService.Update<SalesReceipt>((SalesReceipt)m_currentEntity);
						break;
					case OperationEnum.query:
						QueryService<SalesReceipt> QSSr = new QueryService<SalesReceipt>(context);
						// Worked case: with maxResults at -1 and a Count of 37, the field becomes
						// 37, and it passes both caps unchanged.
						if (this.maxResults < 0)
						{
							this.maxResults = QSSr.Count();
						}
						if (this.maxResults == 0)
						{
							this.maxResults = 500;
						}
						else if (this.maxResults > 500)
						{
							this.maxResults = 500;
						}
						if (!(query.Contains(max)))
						{
							query = query + string.Format(" {0}", max);
							query = query + string.Format(" {0}", this.maxResults.ToString());
						}
						m_currentEntity = QSSr.ExecuteIdsQuery(query, QueryOperationType.query);
						break;
					case OperationEnum.@void:
						m_currentEntity = dService.Void<SalesReceipt>((SalesReceipt)m_currentEntity);
						break;
				}
				if (op == OperationEnum.query)
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
						Result = false;
					}
					else
					{
						Result = true;
						if (m_currentEntity.GetType() == typeof(ReadOnlyCollection<SalesReceipt>))
						{
							foreach (SalesReceipt ent in ((ReadOnlyCollection<SalesReceipt>)m_currentEntity))
							{
								// Each receipt is stored as its own entry, so m_RsEntities can mix
								// record types when different methods run on the same object.
								m_RsEntities.Add(ent);
							}
							if (m_RsEntities.Count == 0)
							{
								m_currentEntity = null;
								SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
								Result = false;
							}
							else
							{
								m_currentEntity = m_RsEntities[0];
							}
						}
					}
				}
				else
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
						Result = false;
					}
				}
			}
			catch
			{
				throw;
			}

			return Result;
		}

		/// <summary>
		/// Applies op to the TimeActivity in m_currentEntity, following the same create, delete,
		/// update, query and void steps.
		/// </summary>
		private bool ExecuteTimeActivityOp()
		{
			bool Result = true;
			try
			{
				switch (op)
				{
					case OperationEnum.create:
						m_currentEntity = dService.Add<TimeActivity>((TimeActivity)m_currentEntity);
						break;
					case OperationEnum.delete:
						m_currentEntity = dService.Delete<TimeActivity>((TimeActivity)m_currentEntity);
						break;
					// With SparseUpdate true, the update is marked sparse; with it false, both the
					// value and its specified flag are false.
					case OperationEnum.update:
						((TimeActivity)m_currentEntity).sparse = SparseUpdate;
						((TimeActivity)m_currentEntity).sparseSpecified = SparseUpdate;
						m_currentEntity = dService.Update<TimeActivity>((TimeActivity)m_currentEntity);
						break;
					case OperationEnum.query:
						QueryService<TimeActivity> QSTa = new QueryService<TimeActivity>(context);
						if (this.maxResults < 0)
						{
							this.maxResults = QSTa.Count();
						}
						if (this.maxResults == 0)
						{
							this.maxResults = 500;
						}
						else if (this.maxResults > 500)
						{
							this.maxResults = 500;
						}
						if (!(query.Contains(max)))
						{
							// Worked case: a query text ending in a WHERE clause, with maxResults
							// 100, gains a space, the max value, a space and 100 at its end.
							query = query + string.Format(" {0}", max);
							query = query + string.Format(" {0}", this.maxResults.ToString());
						}
						m_currentEntity = QSTa.ExecuteIdsQuery(query, QueryOperationType.query);
						break;
					case OperationEnum.@void:
						m_currentEntity = dService.Void<TimeActivity>((TimeActivity)m_currentEntity);
						break;
				}
				if (op == OperationEnum.query)
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
						Result = false;
					}
					else
					{
						Result = true;
						if (m_currentEntity.GetType() == typeof(ReadOnlyCollection<TimeActivity>))
						{
							foreach (TimeActivity ent in ((ReadOnlyCollection<TimeActivity>)m_currentEntity))
							{
								m_RsEntities.Add(ent);
							}
							if (m_RsEntities.Count == 0)
							{
								m_currentEntity = null;
								SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
								Result = false;
							}
							else
							{
								m_currentEntity = m_RsEntities[0];
							}
						}
					}
				}
				else
				{
					// Delete, create, update and void all share this check: any non-null reply
					// counts as success, whatever it contains.
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
						Result = false;
					}
				}
			}
			catch
			{
				throw;
			}

			return Result;
		}

		/// <summary>
		/// Applies op to the VendorCredit in m_currentEntity, with the same query limits of 1 to
		/// 500 records.
		/// </summary>
		private bool ExecuteVendorCreditOp()
		{
			bool Result = true;
			try
			{
				switch (op)
				{
					case OperationEnum.create:
						m_currentEntity = dService.Add<VendorCredit>((VendorCredit)m_currentEntity);
						break;
					case OperationEnum.delete:
						m_currentEntity = dService.Delete<VendorCredit>((VendorCredit)m_currentEntity);
						break;
					case OperationEnum.update:
						((VendorCredit)m_currentEntity).sparse = SparseUpdate;
						((VendorCredit)m_currentEntity).sparseSpecified = SparseUpdate;
						m_currentEntity = dService.Update<VendorCredit>((VendorCredit)m_currentEntity);
						break;
					case OperationEnum.query:
						QueryService<VendorCredit> QSVc = new QueryService<VendorCredit>(context);
						if (this.maxResults < 0)
						{
							this.maxResults = QSVc.Count();
						}
						if (this.maxResults == 0)
						{
							this.maxResults = 500;
						}
						else if (this.maxResults > 500)
						{
							this.maxResults = 500;
						}
						// The Contains test is case-sensitive, so it only detects the max keyword
						// written exactly as the max field holds it.
						if (!(query.Contains(max)))
						{
							query = query + string.Format(" {0}", max);
							query = query + string.Format(" {0}", this.maxResults.ToString());
						}
						m_currentEntity = QSVc.ExecuteIdsQuery(query, QueryOperationType.query);
						break;
					case OperationEnum.@void:
						m_currentEntity = dService.Void<VendorCredit>((VendorCredit)m_currentEntity);
						break;
				}
				if (op == OperationEnum.query)
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
						Result = false;
					}
					else
					{
						Result = true;
						if (m_currentEntity.GetType() == typeof(ReadOnlyCollection<VendorCredit>))
						{
							foreach (VendorCredit ent in ((ReadOnlyCollection<VendorCredit>)m_currentEntity))
							{
								m_RsEntities.Add(ent);
							}
							if (m_RsEntities.Count == 0)
							{
								// Setting m_currentEntity to null here keeps the later reader from
								// mistaking an empty collection for a record.
								m_currentEntity = null;
								SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
								Result = false;
							}
							else
							{
								m_currentEntity = m_RsEntities[0];
							}
						}
					}
				}
				else
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
						Result = false;
					}
				}
			}
			catch
			{
				throw;
			}

			return Result;
		}

		/// <summary>
		/// Applies op to the Account in m_currentEntity; accounts go through the same void path as
		/// the transaction types above.
		/// </summary>
		private bool ExecuteAccountOp()
		{
			bool Result = true;
			try
			{
				switch (op)
				{
					case OperationEnum.create:
						m_currentEntity = dService.Add<Account>((Account)m_currentEntity);
						break;
					case OperationEnum.delete:
						m_currentEntity = dService.Delete<Account>((Account)m_currentEntity);
						break;
					case OperationEnum.update:
						((Account)m_currentEntity).sparse = SparseUpdate;
						((Account)m_currentEntity).sparseSpecified = SparseUpdate;
						m_currentEntity = dService.Update<Account>((Account)m_currentEntity);
						break;
					case OperationEnum.query:
						QueryService<Account> QSAc = new QueryService<Account>(context);
						// Count() makes its own call to the service before the main query, so a
						// negative maxResults costs an extra request.
						if (this.maxResults < 0)
						{
							this.maxResults = QSAc.Count();
						}
						if (this.maxResults == 0)
						{
							this.maxResults = 500;
						}
						else if (this.maxResults > 500)
						{
							this.maxResults = 500;
						}
						if (!(query.Contains(max)))
						{
							query = query + string.Format(" {0}", max);
							query = query + string.Format(" {0}", this.maxResults.ToString());
						}
						m_currentEntity = QSAc.ExecuteIdsQuery(query, QueryOperationType.query);
						break;
					case OperationEnum.@void:
						m_currentEntity = dService.Void<Account>((Account)m_currentEntity);
						break;
				}
				if (op == OperationEnum.query)
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
						Result = false;
					}
					else
					{
						Result = true;
						if (m_currentEntity.GetType() == typeof(ReadOnlyCollection<Account>))
						{
							foreach (Account ent in ((ReadOnlyCollection<Account>)m_currentEntity))
							{
								m_RsEntities.Add(ent);
							}
							if (m_RsEntities.Count == 0)
							{
								m_currentEntity = null;
								SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
								Result = false;
							}
							else
							{
								// After a successful query, m_currentEntity holds a single
								// Account, not the collection, so code expecting a list must read
								// m_RsEntities.
								m_currentEntity = m_RsEntities[0];
							}
						}
					}
				}
				else
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
						Result = false;
					}
				}
			}
			catch
			{
				throw;
			}

			return Result;
		}

		/// <summary>
		/// Applies op to the entity of type Class held in m_currentEntity, using the same service
		/// calls and checks.
		/// </summary>
		private bool ExecuteClassOp()
		{
			bool Result = true;
			try
			{
				switch (op)
				{
					case OperationEnum.create:
						m_currentEntity = dService.Add<Class>((Class)m_currentEntity);
						break;
					case OperationEnum.delete:
						m_currentEntity = dService.Delete<Class>((Class)m_currentEntity);
						break;
					case OperationEnum.update:
						((Class)m_currentEntity).sparse = SparseUpdate;
						((Class)m_currentEntity).sparseSpecified = SparseUpdate;
						m_currentEntity = dService.Update<Class>((Class)m_currentEntity);
						break;
					case OperationEnum.query:
						QueryService<Class> QSCls = new QueryService<Class>(context);
						if (this.maxResults < 0)
						{
							this.maxResults = QSCls.Count();
						}
						// A maxResults of exactly 500 passes both checks unchanged, and 501 is
						// lowered to 500.
						if (this.maxResults == 0)
						{
							this.maxResults = 500;
						}
						else if (this.maxResults > 500)
						{
							this.maxResults = 500;
						}
						if (!(query.Contains(max)))
						{
							query = query + string.Format(" {0}", max);
							query = query + string.Format(" {0}", this.maxResults.ToString());
						}
						m_currentEntity = QSCls.ExecuteIdsQuery(query, QueryOperationType.query);
						break;
					case OperationEnum.@void:
						m_currentEntity = dService.Void<Class>((Class)m_currentEntity);
						break;
				}
				if (op == OperationEnum.query)
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
						Result = false;
					}
					else
					{
						Result = true;
						if (m_currentEntity.GetType() == typeof(ReadOnlyCollection<Class>))
						{
							foreach (Class ent in ((ReadOnlyCollection<Class>)m_currentEntity))
							{
								m_RsEntities.Add(ent);
							}
							if (m_RsEntities.Count == 0)
							{
								m_currentEntity = null;
								SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
								Result = false;
							}
							else
							{
								m_currentEntity = m_RsEntities[0];
							}
						}
					}
				}
				else
				{
					if (m_currentEntity == null)
					{
						// Any null reply outside a query, including from a void, sets the same
						// -510 error as the other entity types.
						SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
						Result = false;
					}
				}
			}
			catch
			{
				throw;
			}

			return Result;
		}

		/// <summary>
		/// Applies op to the Department in m_currentEntity and is the last of the eight methods in
		/// this file with the same layout.
		/// </summary>
		private bool ExecuteDepartmentOp()
		{
			bool Result = true;
			try
			{
				switch (op)
				{
					case OperationEnum.create:
						m_currentEntity = dService.Add<Department>((Department)m_currentEntity);
						break;
					case OperationEnum.delete:
						m_currentEntity = dService.Delete<Department>((Department)m_currentEntity);
						break;
					case OperationEnum.update:
						((Department)m_currentEntity).sparse = SparseUpdate;
						((Department)m_currentEntity).sparseSpecified = SparseUpdate;
						m_currentEntity = dService.Update<Department>((Department)m_currentEntity);
						break;
					case OperationEnum.query:
						QueryService<Department> QSD = new QueryService<Department>(context);
						if (this.maxResults < 0)
						{
							this.maxResults = QSD.Count();
						}
						if (this.maxResults == 0)
						{
							this.maxResults = 500;
						}
						else if (this.maxResults > 500)
						{
							this.maxResults = 500;
						}
						// Worked case: a second call with a query text that already ends in the
						// max clause and 20 keeps 20, even after maxResults was set to 300.
						if (!(query.Contains(max)))
						{
							query = query + string.Format(" {0}", max);
							query = query + string.Format(" {0}", this.maxResults.ToString());
						}
						m_currentEntity = QSD.ExecuteIdsQuery(query, QueryOperationType.query);
						break;
					case OperationEnum.@void:
						m_currentEntity = dService.Void<Department>((Department)m_currentEntity);
						break;
				}
				if (op == OperationEnum.query)
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
						Result = false;
					}
					else
					{
						Result = true;
						if (m_currentEntity.GetType() == typeof(ReadOnlyCollection<Department>))
						{
							foreach (Department ent in ((ReadOnlyCollection<Department>)m_currentEntity))
							{
								m_RsEntities.Add(ent);
							}
							if (m_RsEntities.Count == 0)
							{
								m_currentEntity = null;
								SetError(ref genError, new FMBOError("No results found", "PCQO_RqExecute", "Info", 1), "Informational Warning");
								Result = false;
							}
							else
							{
								// The first department in m_RsEntities becomes the current entity,
								// while the list keeps every department appended so far.
								m_currentEntity = m_RsEntities[0];
							}
						}
					}
				}
				else
				{
					if (m_currentEntity == null)
					{
						SetError(ref genError, new FMBOError("There was an error during the operation", "PCQO_RqExecute", "Error", -510), "Execution Error");
						Result = false;
					}
				}
			}
			catch
			{
				// Service exceptions pass through unchanged, and genError is left as it was before
				// the call.
				throw;
			}

			return Result;
		}

		#endregion
	}
}
