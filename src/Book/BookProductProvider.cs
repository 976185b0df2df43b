/*
 * Offers book products for ordering. It loads a product catalogue through BookProductLoader and
 * keeps it in a dictionary keyed by project ID. It then decides whether a user's project fits one
 * of those products by project type, required sections and page size. Initialize must run first;
 * GetProductUpdates, GetProjects and Order check for it and throw otherwise. Product refreshes run
 * on a background thread that replaces the dictionary and sets ProductUpdateStatus. PrepareOrder
 * builds an order from a clone of the chosen product with render settings for its Pages and
 * optional Cover sections, and Order passes that order to the purchase form.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using Obvivia.Interfaces.OrderProvider;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;

namespace Obvivia.Reseller.SOLVATEC.Book
{
	using PhotoCenterSettings = Obvivia.Reseller.SOLVATEC.PagePrint.PhotoCenterSettings;

	/// <summary>
	/// This provider enables book ordering services.
	/// </summary>
	internal class BookProductProvider : InternalProvider
	{
		#region Members
		private const int DISTRICT_PHOTO_5X7_ID = 6200;

		/// <summary>
		/// Held for the host through the Settings property; nothing in this class reads it.
		/// </summary>
		private XmlElement xmlSettings;
		/// <summary>
		/// Set only at the end of a successful Initialize; CheckInitialized tests it, and
		/// Initialize refuses a second call once it is true.
		/// </summary>
		private bool bInitialized;
		/// <summary>
		/// Non-null while a refresh thread runs; GetProductsThread clears it in its finally block
		/// so that a later GetProductUpdates can start a new one.
		/// </summary>
		private Thread objThread;
		private ProductUpdateStatus statusUpdates;
		/// <summary>
		/// Decides whether listBookProducts may be handed out: GetProjects returns an empty
		/// dictionary unless this is Ready.
		/// </summary>
		private ProductInformationStatus statusProducts = ProductInformationStatus.OutOfDate;
		/// <summary>
		/// Product specs keyed by ID, keeping the first spec when the loader gives duplicate IDs;
		/// replaced as a whole on each rebuild.
		/// </summary>
		private Dictionary<string, ProjectSpec> listBookProducts = new Dictionary<string, ProjectSpec>();
		private string sLocalDataFolder = string.Empty;
		/// <summary>
		/// Most recent exception caught by several methods, exposed through LastException.
		/// </summary>
		private Exception exLast;
		#endregion

		#region Provider members
		/// <summary>
		/// Loads BookOrders.xml from the executing assembly's folder into PhotoCenterSettings when
		/// that file exists; a missing file is skipped, not treated as an error. It then sets up
		/// the loader with the local data folder and builds the product list. Any failure is
		/// recorded, logged and rethrown, leaving bInitialized false so that Initialize may be
		/// called again.
		/// </summary>
		internal override void Initialize(string LocalDataFolder)
		{
			if (bInitialized)
			{
				throw new Exception("Already initialized.");
			}
			try
			{
				Assembly thisAssembly = Assembly.GetExecutingAssembly();
				string sPath = Path.GetDirectoryName(thisAssembly.Location);
				string sFilename = Path.Combine(sPath, "BookOrders.xml");
				if (File.Exists(sFilename))
				{
					XmlDocument docSettings = new XmlDocument();
					docSettings.Load(sFilename);
					PhotoCenterSettings.Initialize(docSettings);
				}

				sLocalDataFolder = LocalDataFolder;

				// The loader must be set up before BuildProjectSpecList, which reads
				// BookProductLoader.Current.
				BookProductLoader.Initialize(sLocalDataFolder);

				BuildProjectSpecList();
				statusProducts = ProductInformationStatus.Ready;
				bInitialized = true;
			}
			catch (Exception exUnhandled)
			{
				exLast = exUnhandled;
				ErrorService.Log(exUnhandled);
				throw exUnhandled;
			}
		}

		/// <summary>
		/// Starts at most one refresh thread at a time; a call made while one is running is only
		/// logged. The status is set to Updating before the thread starts, so a caller polling
		/// ProductUpdateStatus right after this returns sees Updating rather than the previous
		/// result.
		/// </summary>
		internal override void GetProductUpdates()
		{
			CheckInitialized();
			if (objThread == null)
			{
				statusUpdates = ProductUpdateStatus.Updating;
				ThreadStart objStart = new ThreadStart(GetProductsThread);
				objThread = new Thread(objStart);
				objThread.Name = "GetBookProducts";
				objThread.Start();
			}
			else
			{
				ErrorService.Log(new Exception("The GetProducts thread is already running."));
			}
		}

		internal override ProductUpdateStatus ProductUpdateStatus
		{
			get
			{
				return statusUpdates;
			}
		}

		/// <summary>
		/// When Ready, returns the field's dictionary itself rather than a copy; otherwise an empty
		/// one. Null comes back only if an exception is caught.
		/// </summary>
		internal override Dictionary<string, ProjectSpec> GetProjects()
		{
			CheckInitialized();
			try
			{
				if (statusProducts == ProductInformationStatus.Ready)
				{
					return listBookProducts;
				}
				else
				{
					return new Dictionary<string, ProjectSpec>();
				}
			}
			catch (Exception exUnhandled)
			{
				exLast = exUnhandled;
				ErrorService.Log(exUnhandled);
				return null;
			}
		}

		/// <summary>
		/// These three category calls go straight to the loader's current instance without
		/// CheckInitialized.
		/// </summary>
		public override string[] GetCategoryNames()
		{
			return BookProductLoader.Current.GetCategoryNames();
		}

		public override string[] GetCategoryProjectIDs(string CategoryName)
		{
			return BookProductLoader.Current.GetCategoryProjectIDs(CategoryName);
		}
		public override ProjectSpec[] GetCategoryProjects(string CategoryName)
		{
			return BookProductLoader.Current.GetCategoryProjects(CategoryName);
		}

		/// <summary>
		/// A project can be ordered if its ID is itself a catalogue ID, or if GetWorkableProject
		/// finds any product whose type, sections and page sizes fit it. Exceptions are shown to
		/// the user and give false.
		/// </summary>
		internal override bool CanOrder(ProjectSpec TargetProject)
		{
			try
			{
				//Is it a product line we support?
				if (listBookProducts.ContainsKey(TargetProject.ID))
				{
					return true;
				}
				else
				{
					return (GetWorkableProject(TargetProject) != null);
				}
			}
			catch (Exception exUnhandled)
			{
				ErrorService.Show(exUnhandled);
				return false;
			}
		}

		/// <summary>
		/// Lists every catalogue product that IsWorkableProject accepts for this project; an empty
		/// array means none fit or an error occurred.
		/// </summary>
		internal override ProjectSpec[] GetOrderProjectOptions(ProjectSpec TargetProject)
		{
			try
			{
				return GetWorkableProjects(TargetProject);
			}
			catch (Exception exUnhandled)
			{
				ErrorService.Show(exUnhandled);
				return new ProjectSpec[0];
			}
		}

		/// <summary>
		/// Builds the order for catalogue product TargetID from the user's TargetProject. On
		/// success BuildProject is the cloned product, and BuildOrder holds a Pages section plus a
		/// Cover section when the product has a user-editable cover. On failure the error is shown
		/// and false returned; BuildProject stays null, but BuildOrder is already set if the
		/// failure comes after it is created.
		/// </summary>
		internal override bool PrepareOrder(ProjectSpec TargetProject, string TargetID, out ProjectSpec BuildProject, out OrderWrapperEx BuildOrder)
		{
			BuildProject = null;
			BuildOrder = null;
			try
			{
				if (!CanOrder(TargetProject))
				{
					throw new Exception(string.Format("This provider does not support the requested product ({0}).", TargetProject.Name));
				}
				// CanOrder alone does not tie TargetProject to TargetID; this check also requires
				// TargetID to be in the catalogue and the page sizes to match.
				if(!IsWorkableProject(TargetProject,TargetID))
				{
					throw new Exception(string.Format("This provider does not support the requested product ({0}).", TargetProject.ID));
				}
				ProjectSpec projTarget = (ProjectSpec)listBookProducts[TargetID].Clone();

				// The cast throws if Pages is some other section type, which ends in the catch and
				// a false result.
				UserSectionSpec secPages = (UserSectionSpec)projTarget.FindSectionByName("Pages");
				if (secPages == null)
				{
					throw new Exception("The project does not contain a 'Pages' section.");
				}
				BuildOrder = new OrderWrapperEx("Book order", projTarget);

				SectionRenderSpec secRender = new SectionRenderSpec();
				secRender.FileType = RenderFileType.Jpg;
				secRender.ImageType = RenderImageType.RGB;
				secRender.ImageQuality = 90;
				secRender.RenderGutterData = true;

				//Set the log to be rendered
				if (projTarget.ProjectType == ProjectType.Book)
				{
					Icons res = new Icons();
					//Get the size and placement values for tha page (mm)
					float fHeight = res.LogoPageLogo.Height / secPages.PageSpec.DefaultResolution;
					float fWidth = res.LogoPageLogo.Width / secPages.PageSpec.DefaultResolution;
					// Centres the logo across the page width: for example, a 50 mm wide logo on a
					// 210 mm page gives fLeft = 80. fTop puts the logo's bottom edge
					// ToMillimeters(1f) above the page's bottom edge.
					float fLeft = (secPages.PageSpec.Width - fWidth) / 2f;
					float fTop = secPages.PageSpec.Height - fHeight - MathSupport.ToMillimeters(1f);

					//Create the frame for the logo element
					RectangleF rectPosition = new RectangleF(fLeft, fTop, fWidth, fHeight);

					Color BackColor = Color.FromArgb(68, 85, 96);
					// Only Book projects get a logo sheet built from the Icons resource; other
					// types render with no logo page, though FullLogoSheet is set to true in both
					// branches.
					LogoPage ppLogoPage = new LogoPage(res.LogoPageLogo, rectPosition);
					secRender.LogoPage = ppLogoPage;
					secRender.FullLogoSheet = true;
				}
				else
				{
					secRender.LogoPage = null;
					secRender.FullLogoSheet = true;
				}

				// The Pages section is always added first; the Cover section, if any, follows it.
				OrderSection osSection = new OrderSection("Pages", secRender);
				BuildOrder.AddSection(osSection);

				//Does the product have a cover section?
				bool bHasCover = false;
				// A cover counts only if it is a UserSectionSpec, or a CoverOptionSectionSpec with
				// a user section; a missing cover or any other section type leaves the order with
				// Pages only.
				SectionSpec secCover = projTarget.FindSectionByName("Cover");
				if (secCover is UserSectionSpec)
				{
					bHasCover = true;
				}
				else if (secCover is CoverOptionSectionSpec)
				{
					CoverOptionSectionSpec optCover = (CoverOptionSectionSpec)secCover;
					if (optCover.HasUserSection)
					{
						bHasCover = true;
					}
				}

				if (bHasCover)
				{
					//Yes, add an order section for it.
					SectionRenderSpec secCoverRender = new SectionRenderSpec();
					// Covers render as PNG rather than JPG like the pages, and without a logo
					// sheet.
					secCoverRender.FileType = RenderFileType.Png;
					secCoverRender.ImageType = RenderImageType.RGB;
					secCoverRender.ImageQuality = 90;
					secCoverRender.LogoPage = null;
					secCoverRender.FullLogoSheet = false;
					secCoverRender.RenderGutterData = false;	//No gutter data for covers.

					OrderSection osSecCover = new OrderSection("Cover", secCoverRender);
					BuildOrder.AddSection(osSecCover);
				}

				BuildProject = projTarget;
				return true;
			}
			catch (Exception exUnhandled)
			{
				ErrorService.Show(exUnhandled);
				return false;
			}
		}

		/// <summary>
		/// Refuses a new purchase while RemoteJob.CurrentJob is still uploading: the user may open
		/// the upload monitor, and false is returned either way. Otherwise the result is whatever
		/// PurchaseBook returns for this order and provider.
		/// </summary>
		internal override bool Order(OrderWrapperEx TargetOrder)
		{
			CheckInitialized();
			try
			{
				FormRemotePurchase formPurchase = new FormRemotePurchase();

				RemoteJob job = RemoteJob.CurrentJob;
				if (job.Uploading)
				{
					string sMessage = "The last job is still uploading.  Do you want to view its status?";
					if (MessageBox.Show(sMessage, "Print", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						formPurchase.PurchaseMonitor();
					}
					return false;
				}
				else
				{
					return formPurchase.PurchaseBook(TargetOrder, this);
				}
			}
			catch (Exception exUnhandled)
			{
				ErrorService.Show(exUnhandled);
				exLast = exUnhandled;
				return false;
			}
		}

		internal override XmlElement Settings
		{
			get
			{
				return xmlSettings;
			}
			set
			{
				xmlSettings = value;
			}
		}

		internal override string SettingsName
		{
			get
			{
				return "Orders";
			}
		}

		internal override Exception LastException
		{
			get
			{
				return exLast;
			}
		}

		#endregion

		#region Internal members
		private void CheckInitialized()
		{
			if (!bInitialized)
			{
				throw new Exception("The order provider has not yet been intialized");
			}
		}

		/// <summary>
		/// Body of the refresh thread: downloads updates, rebuilds the product list, then reports
		/// UpToDate, or OutOfDate with exLast set when either step throws.
		/// </summary>
		private void GetProductsThread()
		{
			try
			{
				// If the list rebuild fails, BuildProjectSpecList sets statusProducts to OutOfDate
				// and rethrows, so this run ends OutOfDate too.
				statusUpdates = ProductUpdateStatus.Updating;
				BookProductLoader.DownloadProductUpdates();
				BuildProjectSpecList();
				statusUpdates = ProductUpdateStatus.UpToDate;
			}
			catch (Exception exUnhandled)
			{
				exLast = exUnhandled;
				statusUpdates = ProductUpdateStatus.OutOfDate;
			}
			finally
			{
				objThread = null;
			}
		}

		/// <summary>
		/// Asks the loader's current instance for its book products and indexes them by ID. On
		/// success the status becomes Ready; on failure it becomes OutOfDate and the exception is
		/// rethrown to the caller.
		/// </summary>
		private void BuildProjectSpecList()
		{
			try
			{
				// A new dictionary is filled and then assigned, so an earlier result returned by
				// GetProjects is not cleared by a rebuild, and readers never see a partial one.
				Dictionary<string, ProjectSpec> listNew = new Dictionary<string, ProjectSpec>();
				ProjectSpec[] aProjects = BookProductLoader.Current.GetBookProducts();
				foreach (ProjectSpec project in aProjects)
				{
					if (!listNew.ContainsKey(project.ID))
					{
						listNew.Add(project.ID, project);
					}
				}
				listBookProducts = listNew;
				statusProducts = ProductInformationStatus.Ready;
			}
			catch (Exception exUnhandled)
			{
				exLast = exUnhandled;
				statusProducts = ProductInformationStatus.OutOfDate;
				throw;
			}
		}

		/// <summary>
		/// Checks one catalogue product, TargetID, against the user's SourceProject. The ID must be
		/// in the catalogue, and the source must be a Calendar, Book or Folder with a Pages
		/// section; a Book also needs a Cover section. For books, cover sizes are compared only
		/// when the target has a user cover with MinPages above zero (for a cover option, also with
		/// no stock section). Finally, the page sizes in the Pages sections must agree within 4%.
		/// Any exception is logged and gives false.
		/// </summary>
		private bool IsWorkableProject(ProjectSpec SourceProject, string TargetID)
		{
			try
			{
				//Check that it's a supported product first.
				if (!(listBookProducts.ContainsKey(TargetID)))
				{
					return false;
				}

				//Check that the project type is appropriate.
				if (SourceProject.ProjectType != ProjectType.Calendar &&
					SourceProject.ProjectType != ProjectType.Book &&
					SourceProject.ProjectType != ProjectType.Folder)
				{
					return false;
				}

				// A Pages section of another section type makes this cast throw, which the catch
				// turns into false.
				UserSectionSpec scourcePages = (UserSectionSpec)SourceProject.FindSectionByName("Pages");
				if (scourcePages == null)
				{
					return false;
				}

				//Is the cover section OK for books?
				SectionSpec secscourceCover = (SectionSpec)SourceProject.FindSectionByName("Cover");
				if (SourceProject.ProjectType == ProjectType.Book && secscourceCover == null)
				{
					return false;
				}

				ProjectSpec projTarget = listBookProducts[TargetID];

				//If it's a book then end sure the page range of the source can be supported by the target.
				if (SourceProject.ProjectType == ProjectType.Book)
				{
					//Determine if the range target product supports the required range is < than the cource range.
					bool bSupportVarying = false;
					PageSpec targetCoverSpec = null;
					SectionSpec sectargetCover = projTarget.FindSectionByName("Cover");
					if (sectargetCover is UserSectionSpec)
					{
						UserSectionSpec ussectargetCover = (UserSectionSpec)sectargetCover;
						if (ussectargetCover.MinPages > 0)
						{
							targetCoverSpec = ussectargetCover.PageSpec;
							bSupportVarying = true;
						}
					}
					else if (sectargetCover is CoverOptionSectionSpec)
					{
						CoverOptionSectionSpec optCover = (CoverOptionSectionSpec)sectargetCover;
						if (!optCover.HasStockSection && optCover.HasUserSection)
						{
							if (optCover.UserSection.MinPages > 0)
							{
								targetCoverSpec = optCover.UserSection.PageSpec;
								bSupportVarying = true;
							}
						}
					}

					//If the target product does not support varying covers but the source cover
					//section is 'UserSectionSpec' then we assume required range of <= 1 which should
					//always be supported.

					if (bSupportVarying)
					{
						//If the target supports varying cover sections then make sure they're the same size.
						PageSpec sourceCoverSpec = null;
						if (secscourceCover is CoverOptionSectionSpec)
						{
							CoverOptionSectionSpec optCover = (CoverOptionSectionSpec)secscourceCover;
							if (!optCover.HasUserSection)
							{
								return false;
							}
							sourceCoverSpec = optCover.UserSection.PageSpec;
						}
						else if (secscourceCover is UserSectionSpec)
						{
							sourceCoverSpec = ((UserSectionSpec)secscourceCover).PageSpec;
						}
						else
						{
							return false;
						}
						
						// The source cover is passed first, so the 4% tolerance is measured
						// against the source size.
						if (!IsWorkablePageSize(sourceCoverSpec, targetCoverSpec))
						{
							return false;
						}
					}
				}

				UserSectionSpec sectargetPages = (UserSectionSpec)projTarget.FindSectionByName("Pages");
				if (sectargetPages == null)
				{
					return false;
				}

				//Now examine the individual page sizes.
				return (IsWorkablePageSize(scourcePages.PageSpec, sectargetPages.PageSpec));
			}
			catch(Exception exUnhandled)
			{
				ErrorService.Log(exUnhandled);
				return false;
			}
		}

		/// <summary>
		/// Returns the first catalogue product, in the dictionary's enumeration order, that fits
		/// SourceProject, or null if none does or an exception is caught. It uses the same type and
		/// section rules as IsWorkableProject. Here, though, the cover comparison is switched on by
		/// the source's own cover (a user cover with MinPages above zero, or a cover option with
		/// only a user section), and targets lacking a user cover are skipped.
		/// </summary>
		private ProjectSpec GetWorkableProject(ProjectSpec SourceProject)
		{
			try
			{
				//Check that the project type is appropriate.
				if (SourceProject.ProjectType != ProjectType.Calendar &&
					SourceProject.ProjectType != ProjectType.Book &&
					SourceProject.ProjectType != ProjectType.Folder)
				{
					return null;
				}

				UserSectionSpec secscourcePages = (UserSectionSpec)SourceProject.FindSectionByName("Pages");
				if (secscourcePages == null)
				{
					return null;
				}

				//Is the cover section OK for books?
				SectionSpec secCover = (SectionSpec)SourceProject.FindSectionByName("Cover");
				if (SourceProject.ProjectType == ProjectType.Book && secCover == null)
				{
					return null;
				}

				foreach (ProjectSpec projTarget in listBookProducts.Values)
				{
					//If it's a book then end sure the page range of the source can be supported by the target.
					if (SourceProject.ProjectType == ProjectType.Book)
					{
						bool bSupportVarying = false;
						PageSpec specSourceCoverSpec = null;
						if (secCover is UserSectionSpec)
						{
							UserSectionSpec ussecCover = (UserSectionSpec)secCover;
							if (ussecCover.MinPages > 0)
							{
								specSourceCoverSpec = ussecCover.PageSpec;
								bSupportVarying = true;
							}

						}
						else if (secCover is CoverOptionSectionSpec)
						{
							CoverOptionSectionSpec optCover = (CoverOptionSectionSpec)secCover;
							if (!optCover.HasStockSection && optCover.HasUserSection)
							{
								if (optCover.UserSection.MinPages > 0)
								{
									specSourceCoverSpec = optCover.UserSection.PageSpec;
									bSupportVarying = true;
								}
							}
						}

						if (bSupportVarying)
						{
							//Make sure the cover sections are the same size.
							PageSpec specTargetCoverSpec = null;
							SectionSpec sectargetCover = projTarget.FindSectionByName("Cover");
							if (sectargetCover is CoverOptionSectionSpec)
							{
								CoverOptionSectionSpec optCover = (CoverOptionSectionSpec)sectargetCover;
								if (!optCover.HasUserSection)
								{
									continue;
								}
								specTargetCoverSpec = optCover.UserSection.PageSpec;
							}
							else if (sectargetCover is UserSectionSpec)
							{
								specTargetCoverSpec = ((UserSectionSpec)sectargetCover).PageSpec;
							}
							else
							{
								continue;
							}
							// The target cover is passed first here, so the tolerance is measured
							// against the target size, the reverse of the cover check in
							// IsWorkableProject.
							if (!IsWorkablePageSize(specTargetCoverSpec, specSourceCoverSpec))
							{
								continue;
							}
						}
					}

					//Now examine the individual page sizes.
					UserSectionSpec sectargetPages = (UserSectionSpec)projTarget.FindSectionByName("Pages");
					if (sectargetPages != null)
					{
						if (IsWorkablePageSize(secscourcePages.PageSpec, sectargetPages.PageSpec))
						{
							return projTarget;
						}
					}
				}

				return null;
			}
			catch(Exception exUnhandled)
			{
				ErrorService.Log(exUnhandled);
				return null;
			}
		}

		/// <summary>
		/// Runs IsWorkableProject once per catalogue ID; the result follows the dictionary's
		/// enumeration order.
		/// </summary>
		private ProjectSpec[] GetWorkableProjects(ProjectSpec TargetProject)
		{
			try
			{
				List<ProjectSpec> listResult = new List<ProjectSpec>();
				foreach(string sID in listBookProducts.Keys)
				{
					if(IsWorkableProject(TargetProject,sID))
					{
						listResult.Add(listBookProducts[sID]);
					}
				}
				return listResult.ToArray();
			}
			catch(Exception exUnhandled)
			{
				ErrorService.Log(exUnhandled);
				return new ProjectSpec[0];
			}
		}

		/// <summary>
		/// Lets each dimension differ by up to 4% of ProductPage's size.
		/// </summary>
		private bool IsWorkablePageSize(PageSpec ProductPage, PageSpec TargetPage)
		{
			try
			{
				float tolerance = 0.04f;
				return (this.WithinTolerance(ProductPage.Size, TargetPage.Size, tolerance));
			}
			catch (Exception exUnhandled)
			{
				ErrorService.Show(exUnhandled);
				return false;
			}
		}

		/// <summary>
		/// Compares width and height separately, each against a margin of Tolerance times SizeA's
		/// dimension, so swapping the arguments can change the result. Example: a SizeA width of
		/// 200 with Tolerance 0.04 gives a margin of 8, so a width of 207 passes and 209 fails; a
		/// difference equal to the margin passes. A zero SizeA dimension passes only an exact
		/// match.
		/// </summary>
		private bool WithinTolerance(SizeF SizeA, SizeF SizeB, float Tolerance)
		{
			try
			{
				if (Math.Abs(SizeA.Width - SizeB.Width) > SizeA.Width * Tolerance)
				{
					return false;
				}
				if (Math.Abs(SizeA.Height - SizeB.Height) > SizeA.Height * Tolerance)
				{
					return false;
				}
				return true;
			}
			catch (Exception exUnhandled)
			{
				ErrorService.Show(exUnhandled);
				return false;
			}
		}
		#endregion
	}
}
