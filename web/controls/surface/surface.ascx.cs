/*
 * Drives a user control that lists the records of a configurable surface in a paged grid and
 * switches between that grid, a read-only view and an edit form for one record. ReloadControl
 * binds the grid on every call, then uses the record id and the view and new flags to pick the
 * panel to show. BindSurfaceGrid loads rows in one of two ways. For a child surface it loads rows
 * linked to a parent item, possibly creating default child items first. Otherwise it runs a
 * filtered, paged query. SetAggregates then resets the totals and averages that the grid reads
 * before it binds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using Telerik.Web.UI;

// models
using framework_library;
using framework_business;
using Telerik.Web.UI.Upload;

public partial class controls_surface_surface : ISurfaceBase
{
	// Paths
	private const string surfacePath = "~/controls/surface/";
	private const string controlPath = "~/controls/";
	private const string tempPath = "~/upload/temp/";

	private bool mailSent;

	#region load procedures

	/// <summary>
	/// With isPersisting set, only the grid and its column filters are rebound and the visible
	/// panel is left as it was. A record id above zero or isNew opens a single item, and anything
	/// else shows the grid.
	/// </summary>
	public override void ReloadControl(oSurfaceItem item, bool isView, bool isNew, bool isPersisting = false)
	{
		oUser u = handler.ReturnUser();
		// The page size defaults to 50 and is replaced by the grid option when that is positive.
		// The dropdown is moved to that value only if it lists it, so an unlisted size still pages
		// correctly without changing the selection.
		int pageCount = 50;
		if (MainGridOptions.pagingCount > 0)
		{
			pageCount = MainGridOptions.pagingCount;
			if (ddSurfaceEntries.Items.FindByValue(MainGridOptions.pagingCount.ToString()) != null) ddSurfaceEntries.SelectedValue = MainGridOptions.pagingCount.ToString();
		}
		// The New button appears only for user types at or above the grid's add access level.
		btnNew.Visible = (u.userType >= MainGridOptions.addAccessType);
		BindSurfaceGrid(0, pageCount);
		BindSurfaceGridColumnFilters(false);

		if (!isPersisting)
		{
			// show surface item depending on record id
			if (item.recId > 0 | isNew)
			{
				// Only user types above Employee get the field editing tools and the layout toggle.
				if (u.userType > (int)pNums.UserType.Employee)
				{
					this.BindFieldTypes();
					this.BindSequence();
					this.BindLookupCategories();
					this.BindSurfaceApps();
					this.BindContent();
					this.BindComposite();
					this.BindActionTypes();

					CheckBox chkToggleLayout = (CheckBox)pnlSurfaceForm.FindControl("chkToggleLayout");
					if (chkToggleLayout != null)
					{
						chkToggleLayout.Visible = true;
					}
					pnlSurfaceFieldModal.Visible = true;

				}
				else
				{
					chkToggleLayout.Visible = false;
					EnableInlineButtons(false);
					pnlParentSurfaceOptions.Visible = false;
				}
				if (isView)
				{
					// set view panel values
					this.PopulateSurfaceView(item, false);
					// show the view panel
					this.TogglePanels("pnlSurfaceView");
				}
				else
				{
					// set form panel values
					this.PopulateSurfaceForm(item, isNew);
					// show form panel
					this.CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
					// The date-of-birth and age fields are set by name for both a patient layout
					// and an applicant layout.
					this.CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
					this.SetPatientType("PatientType_PatientType_PatientType");
					this.TogglePanels("pnlSurfaceForm");
				}

			}
			else
			{
				// show the item grid panel
				this.TogglePanels("pnlSurfaceGrid");
			}
		}
	}
	#endregion
		#region data read methods

	/// <summary>
	/// Returns the number of rows bound on this page, not the total record count, which goes to
	/// lblCount. On an exception the error is logged and a redirect to the error page is queued
	/// without ending the response, so the method still returns the count reached so far.
	/// </summary>
	private int BindSurfaceGrid(int startIndex, int maxRecords)
	{
		int total = 0;
		try
		{
			oUser user = handler.ReturnUser();
			if (base.SurfaceApp != null)
			{
				oSurface surf = base.SurfaceApp;
				DataTable data = new DataTable();
				// A child surface whose parent item id is zero keeps the empty table and binds an
				// empty grid.
				if(base.IsChildSurface)
				{
					if(base.ParentSurfaceItemId!=0)
					{
						// hide spath filter if set
						this.pnlSurfaceGridFilter.Visible = false;
						// Each entry of MainSurface is checked and reassigns data on a match, so
						// when several entries match, the last one's rows are bound.
						foreach (oSurface s in MainSurface)
						{
							// Only active child-form fields on the parent surface, in sequence
							// order, are checked; the first whose relational surface matches this
							// surface wins and the loop stops.
							foreach (oSurfaceField field in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", base.ParentSurfaceId.ToString() + ",1," + (int)SQLHelper.SQLDataTypeEnum.SQLChildFormData, "sequence", "pal_", false))
							{
								if (field.relationalSurface == s.name)
								{
									int recordLimit = 0;
									// relationalValues holds the row limit, and a blank or
									// non-numeric value parses to 0, which means no limit and no
									// heading suffix.
									int.TryParse(field.relationalValues, out recordLimit);
									// get the key data records- and time records based on the relational item id parameter
									List<oDynamicParam> prms = new List<oDynamicParam>();
									oDynamicParam prm1 = new oDynamicParam();
									prm1.paramDisplayName = "SurfaceID"; prm1.paramObject = base.SurfaceApp.recId; prms.Add(prm1);
									oDynamicParam prm2 = new oDynamicParam();
									prm2.paramDisplayName = "ParentSurfaceItemId"; prm2.paramObject = base.ParentSurfaceItemId; prms.Add(prm2);
									oDynamicParam prm3 = new oDynamicParam();
									prm3.paramDisplayName = "RowLimit"; prm3.paramObject = recordLimit; prms.Add(prm3);
									// check for result, grab last filed result
									data = framework_business.xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", prms, "pal_", false);
									if (recordLimit > 0)
									{
										string recordLimitText = " (Last " + recordLimit.ToString() + ")";
										// The Contains check keeps repeated reloads from appending
										// the suffix again, for example "(Last 5)" stays single.
										if (!lblPanelHeading.Text.Contains(recordLimitText))
											lblPanelHeading.Text = lblPanelHeading.Text + recordLimitText;

										// The first column of the single row is taken as the
										// item's recId.
										if (base.RowLimit == 1 && data.Rows.Count == 1)
										{
											// set surface app item when there is a one to one relationship between surface and item based on the relational value
											foreach (oSurfaceItem item in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", data.Rows[0][0].ToString(), "", "pal_", false))
											{
												base.SurfaceAppItem = item;
												break; // done set one to one match item
											}
										}
									}
									// With no linked rows and defaultToCurrent set, every row
									// returned for parent id 0 is copied into a new item owned by
									// the current user. Each source field value is copied too, and
									// the ParentSurfaceItemId field is pointed at the current
									// parent before saving.
									if (data.Rows.Count == 0 && field.defaultToCurrent)
									{
										// default a grid item creating a child item
										int currentUserRecId = 0;
										if (utils.verifySession("user"))
											currentUserRecId = ((oUser)Session["user"]).recId;
										ArrayList fields = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", s.recId.ToString(), "", "pal_", false);
										List<oDynamicParam> linkedData = new List<oDynamicParam>();
										oDynamicParam linkeddataprm1 = new oDynamicParam();
										linkeddataprm1.paramDisplayName = "SurfaceID"; linkeddataprm1.paramObject = s.recId; linkedData.Add(linkeddataprm1);
										oDynamicParam linkeddataprm2 = new oDynamicParam();
										linkeddataprm2.paramDisplayName = "ParentSurfaceItemId"; linkeddataprm2.paramObject = 0; linkedData.Add(linkeddataprm2);
										foreach (DataRow row in framework_business.xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", linkedData, "pal_", false).Rows)
										{
											string filterSurfaceItemValue = row["itemID"].ToString();
											oSurfaceItem defaultItem = new oSurfaceItem();
											defaultItem.createdBy = currentUserRecId;
											defaultItem.dateCreated = DateTime.Now;
											defaultItem.isActive = true;
											defaultItem.isDeleted = false;
											defaultItem.isWizardCompleted = false;
											defaultItem.lastTabCompleted = 0;
											defaultItem.surfaceId = s.recId;
											defaultItem.recId = framework_business.xData.SaveTyped("recId", typeof(oSurfaceItem), defaultItem, "pal_", false);
											foreach (oSurfaceFieldData fdata in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", filterSurfaceItemValue, "", "pal_", false))
											{
												// Clearing recId makes SaveTyped insert a new row
												// instead of updating the source value.
												fdata.recId = 0;
												fdata.surfaceItemId = defaultItem.recId;
												foreach (oSurfaceField f in fields)
												{
													if (f.recId == fdata.surfaceFieldID)
													{
														if (f.surfaceFieldName == "ParentSurfaceItemId")
															fdata.surfaceFieldValueNum = base.ParentSurfaceItemId;															
													    break;
												    }
											    }
											    fdata.recId = framework_business.xData.SaveTyped("recId", typeof(oSurfaceFieldData), fdata, "pal_", false);
											}
									    }
										// repopulate data after effect
										List<oDynamicParam> dataReset = new List<oDynamicParam>();
										oDynamicParam dataResetprm1 = new oDynamicParam();
										dataResetprm1.paramDisplayName = "SurfaceID"; dataResetprm1.paramObject = s.recId; dataReset.Add(dataResetprm1);
										oDynamicParam dataResetprm2 = new oDynamicParam();
										dataResetprm2.paramDisplayName = "ParentSurfaceItemId"; dataResetprm2.paramObject = base.ParentSurfaceItemId; dataReset.Add(dataResetprm2);
										data = framework_business.xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", dataReset, "pal_", false);
										
									}
									break; // break after relational match exists
								}
							}
						}

					}
				}
				else
				{
					// The parent filter applies to both the count and the paged query, so the page
					// count matches the rows that can be shown.
					string parentFilterCriteria = this.BuildSurfaceGridFilter();
					int currentUserId = 0;
					if (utils.verifySession("user"))
						user = (oUser)Session["user"];
					// filter for restricted surface
					if (surf.linkUser && user.userType == (int)oUser.enumtype.ROAM)
						currentUserId = user.recId;
					// get the total record count of the query for paging
					// check if the user grid filters are set
					int recordCount = framework_business.xData.GetSurfaceDataCount(surf.recId, currentUserId, parentFilterCriteria, false);
					// set paging count options
					lblPageCount.Text = Math.Max(1, (recordCount + maxRecords - 1) / maxRecords).ToString();

					if (lblPageCount.Text == "1")
					{
						btnPageBack.Enabled = false;
						btnPageNext.Enabled = false;
						txbPageNumber.Disabled = true;
					}
					else
					{
						btnPageBack.Enabled = true;
						btnPageNext.Enabled = true;
						txbPageNumber.Disabled = false;
					}
					lblCount.Text = recordCount.ToString();
					int pgValue = 1;
					// A non-numeric entry makes TryParse set pgValue to 0, which falls through to
					// the first page below.
					if (txbPageNumber.Value != string.Empty)
						int.TryParse(txbPageNumber.Value, out pgValue);
					// basic size protection.
					if (pgValue > int.Parse(lblPageCount.Text))
						pgValue = int.Parse(lblPageCount.Text);

					// Page 3 of 50-row pages starts at index 100. An entry of 7 with 3 pages is
					// first clamped to 3.
					if (pgValue > 0)
						startIndex = (pgValue - 1) * maxRecords;
					else
						startIndex = 0;

					if (pgValue > 0)
						txbPageNumber.Value = pgValue.ToString();
					else
						txbPageNumber.Value = "1";

					// The free-text search box filters the paged rows as well.
					string filterCriteria = this.txbSearchSurface.Value;
					data = framework_business.xData.GetSurfaceDataPaged(surf.recId, startIndex, maxRecords, "", filterCriteria, User.recId, currentUserId, parentFilterCriteria, false);
				}
				if (data != null)
					total = data.Rows.Count;
				foreach (Control ctr in pnlSurfaceGrid.Controls)
				{

					// Only controls of exactly type Repeater that sit directly in the grid panel
					// are bound, and aggregates are recomputed before each bind.
					if (ctr.GetType() == typeof(Repeater))
					{
						Repeater rp = (Repeater)ctr;
						this.SetAggregates(data, surf.recId);
						rp.DataSource = data;
						rp.DataBind();
					}
				}
			}
		}
		catch (Exception ex)
		{
			exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"], true);
			base.Response.Redirect("/error", false);
		}
		return total;
	}

	/// <summary>
	/// A null DataTable is passed straight to sumDataTable unchecked. Exceptions are logged and
	/// redirected the same way as in BindSurfaceGrid.
	/// </summary>
	private void SetAggregates(DataTable surfaceData, int surfaceId)
	{
		try
		{
			// reset all values to zero       
			Dictionary<string, decimal> totals = this.SurfaceGridTotals;
			Dictionary<string, decimal> averages = this.SurfaceGridAverages;
			// set aggregates
			foreach (oSurfaceGridOptions options in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", surfaceId.ToString(), "", "pal_", false))
				if (options.showAggregate)
				{
					// Totals//
					foreach (oSurfaceGridAggregate aggregate in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridAggregate), "surfaceId", surfaceId.ToString(), "", "pal_", false))
					{
						foreach (oSurfaceField field in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", aggregate.surfaceFieldId.ToString(), "", "pal_", false))
						{
							// Removing and re-adding a key resets it to zero, so a field listed by
							// two aggregates ends at a single zero entry.
							if (totals.ContainsKey(field.surfaceFieldName))
								totals.Remove(field.surfaceFieldName);
							totals.Add(field.surfaceFieldName, 0);
							// Averages //
							if (averages.ContainsKey(field.surfaceFieldName))
								averages.Remove(field.surfaceFieldName);
							averages.Add(field.surfaceFieldName, 0);
						}
					}
					// Summing runs once per qualifying grid option, after all aggregate keys have
					// been reset.
					this.sumDataTable(surfaceData);
				}

			this.SurfaceGridTotals = totals;
			this.SurfaceGridAverages = averages;
		}
		catch (Exception ex)
		{
			exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"], true);
			base.Response.Redirect("/error", false);
		}
	}
	#endregion
}
