/*
 * Supplies page-print products to the ordering system and sends orders for them to a remote print
 * upload. Initialize must run first: it loads optional settings, starts the product loader and
 * fills a dictionary of products keyed by ID, which GetProjects, CanOrder and the matching helpers
 * read. GetProductUpdates refreshes that dictionary on a background thread and reports progress
 * through ProductUpdateStatus. Matching a user's project to a product compares the sizes of their
 * "Pages" sections within a 4% tolerance, and Order turns the page size into a size label before
 * handing the first section's files to the print form.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

using Obvivia.Interfaces.OrderProvider;
using CaddyShoack;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    internal class PageProductProvider : InternalProvider
    {
        #region Private Data
        /// <summary>
        /// Tracks whether listPageProducts holds a usable list; GetProjects returns an empty
        /// dictionary unless this is UpToDate.
        /// </summary>
        private ProductInformationStatus statusProducts = ProductInformationStatus.Failed;
        private XmlElement xmlSettings = null;
        private bool bInitialized = false;

        /// <summary>
        /// BuildProjectSpecList replaces this as a whole rather than editing it in place, so a
        /// reference handed out earlier never changes under its holder.
        /// </summary>
        private Dictionary<string, ProjectSpec> listPageProducts = new Dictionary<string, ProjectSpec>();
        private string sLocalDataFolder = string.Empty;
        /// <summary>
        /// Non-null only while the update thread runs; the thread clears it in its finally block,
        /// which lets a later GetProductUpdates start a new one.
        /// </summary>
        private Thread objThread;
        private ProductUpdateStatus statusUpdates = ProductUpdateStatus.ClientIdle;
        /// <summary>
        /// Most recent failure caught by any member, exposed through LastException; a later success
        /// does not clear it.
        /// </summary>
        private Exception exLast = null;
        #endregion
        #region Internal Methods
        internal override void Initialize(string LocalDataFolder)
        {
            // A second call throws rather than reloading; bInitialized is set only after every
            // step below succeeds, so a failed call can be retried.
            if (bInitialized == true)
                throw new Exception("Already initialized.");

            try
            {
                // The optional BookOrders.xml is looked up beside this assembly, not in
                // LocalDataFolder; when it is absent, PhotoCenterSettings.Initialize is skipped.
                Assembly assThis = Assembly.GetExecutingAssembly();
                string sPath = Path.GetDirectoryName(assThis.Location);
                string sSettings = Path.Combine(sPath, "BookOrders.xml");
                if (File.Exists(sSettings) == true)
                {
                    XmlDocument xdReader = new XmlDocument();
                    xdReader.Load(sSettings);

                    PhotoCenterSettings.Initialize(xdReader);
                }

                sLocalDataFolder = LocalDataFolder;
				// The loader must be initialized before BuildProjectSpecList, which reads
				// PagePrintProductLoader.Current.
				PagePrintProductLoader.Initialize(sLocalDataFolder);

				BuildProjectSpecList();
                statusProducts = ProductInformationStatus.UpToDate;
                bInitialized = true;
            }
            catch (Exception ex)
            {
                exLast = ex;
                ErrorService.Log(ex);
                throw ex;
            }
        }

        internal override void GetProductUpdates()
        {
            CheckInitialized();

            // Only one update thread runs at a time; a call while one is running logs an error and
            // returns without starting another.
            if (objThread == null)
            {
                // Set before the thread starts so a caller polling ProductUpdateStatus right after
                // this call already sees Pending.
                statusUpdates = ProductUpdateStatus.Pending;

                ThreadStart objStart = new ThreadStart(GetProductsThread);
                objThread = new Thread(objStart);
                objThread.Name = "GetPageProducts";
                objThread.Start();
            }
            else
            {
                ErrorService.Log(new Exception("The GetProducts thread is already running."));
            }
        }

        internal override ProductUpdateStatus ProductUpdateStatus
        {
            get { return statusUpdates; }
        }

        internal override Dictionary<string, ProjectSpec> GetProjects()
        {
            CheckInitialized();

            try
            {
                // While products are not UpToDate, for example after a failed rebuild, callers get
                // a new empty dictionary instead of the previous list.
                if (statusProducts != ProductInformationStatus.UpToDate)
                    return new Dictionary<string, ProjectSpec>();

                // Hands back the field itself, so callers share the instance the provider matches
                // against.
                return listPageProducts;
            }
            catch(Exception ex)
            {
                exLast = ex;
                ErrorService.Log(ex);
                return null;
            }
        }

		public override string[] GetCategoryNames()
		{
			// The three category members read PagePrintProductLoader.Current directly and do not
			// call CheckInitialized.
			return PagePrintProductLoader.Current.GetCategoryNames();
		}

		public override string[] GetCategoryProjectIDs(string CategoryName)
		{
			return PagePrintProductLoader.Current.GetCategoryProjectIDs(CategoryName);
		}

		public override ProjectSpec[] GetCategoryProjects(string CategoryName)
		{
            return PagePrintProductLoader.Current.GetCategoryProjects(CategoryName);
		}

        /// <summary>
        /// Some products are candidates for individual purchase
        /// </summary>
		internal override bool CanOrder(ProjectSpec TargetProject)
		{
			try
			{
                // Machine projects are never orderable here. A project whose ID is itself a known
                // product is orderable, and any other project is orderable when some product's
                // Pages size matches it within tolerance.
                if (TargetProject.ProjectType == ProjectType.Machine)
                    return false;
				if (listPageProducts.ContainsKey(TargetProject.ID) == true)
					return true;

				return (GetWorkableProject(TargetProject) != null);
			}
			catch(Exception ex)
			{
				ErrorService.Show(ex);
				return false;
			}
		}

        internal override ProjectSpec[] GetOrderProjectOptions(ProjectSpec TargetProject)
        {
            try
            {
                // Returns every product whose Pages size matches the target's, which may be
                // several or none; errors are shown to the user and yield an empty array.
                return GetWorkableProjects(TargetProject);
            }
            catch (Exception ex)
            {
                ErrorService.Show(ex);
                return new ProjectSpec[] { };
            }
        }

		internal override bool Order(OrderWrapperEx TargetOrder)
		{
            CheckInitialized();

			try
			{
                string sSizeLabel = string.Empty;
				FormRemotePrint frmRemote = new FormRemotePrint();

				//-----------------------------------------------------------------
				// Can't upload if we're still uploading...
				RemoteJob objJob = RemoteJob.CurrentJob;
				// RemoteJob.CurrentJob is a single shared job, so only one upload can be in
				// flight; the user may open the monitor, but the order is refused either way.
				if(objJob.Uploading == true)
				{
					string sMessage = "The last job is still uploading.  Do you want to view its status?";
					if(MessageBox.Show(sMessage, "Print", MessageBoxButtons.YesNo) == DialogResult.Yes)
						frmRemote.PrintMonitor();

					return false;
				}

				ProjectSpec objProject = TargetOrder.ProjectSpec;
				// The size label comes from the "Pages" section. The three sizes below equal 12 by
				// 12, 8 by 8 and 11 by 8.5 times 25.4 and are matched by exact equality, so a size
				// that differs by any amount falls to the general branch.
				UserSectionSpec objSection = (UserSectionSpec)objProject.FindSectionByName("Pages");
				//-----------------------------------------------------------------
				// Based on the project's page size, we construct a "size" label for the
				// printing provider
				if(objSection.PageSpec.Size == new SizeF(304.8F, 304.8F))
				{
					sSizeLabel = "12x12page";
				}
				else if(objSection.PageSpec.Size == new SizeF(203.2F, 203.2F))
				{
					sSizeLabel = "8x8page";
				}
                else if (objSection.PageSpec.Size == new SizeF(279.4F, 215.9F))
                {
                    sSizeLabel = "11x8.5page";
                }
				else
				{
					// Each side is converted with ToInches, rounded to one decimal and formatted
					// by GetSizeText; a width of 10.5 and a height of 7 give "10.5x7page".
					float fWidth  = (float)Math.Round(objSection.PageSpec.Size.Width.ToInches(), 1);
					float fHeight = (float)Math.Round(objSection.PageSpec.Size.Height.ToInches(), 1);

					string sWidth = GetSizeText(fWidth);
					string sHeight = GetSizeText(fHeight);

					sSizeLabel = string.Format("{0}x{1}page", sWidth, sHeight);
				}

				//-----------------------------------------------------------------
				// Now do the work...
				List<string> lstWork = new List<string>(TargetOrder.Sections[0].Filenames);
                frmRemote.PrintItems(lstWork, sSizeLabel, TargetOrder.OrderName);

				// True is returned once PrintItems returns without throwing.
				return true;
			}
			catch(Exception ex)
			{
				ErrorService.Show(ex);
				exLast = ex;
				return false;
			}
		}

		/// <summary>
		/// Formats a value with at most one decimal place and drops a zero tenth: 10.5 gives "10.5"
		/// and 7.0 gives "7".
		/// </summary>
		private string GetSizeText(float n)
		{
			// Handle tenths
			int iWhole = (int)Math.Truncate(n);
			string sWhole = iWhole.ToString();
			// Multiplying by 10 and taking the remainder by 10 isolates the tenths digit, as 10.5
			// gives 105 % 10 = 5.
			string sFraction = ((int)((n*10)%10)).ToString();

			string sResult = sWhole;
			if(sFraction != "0")
				sResult += ("." + sFraction);

			return sResult;
		}

        internal override XmlElement Settings
        {
            get { return xmlSettings; }
            set { xmlSettings = value; }
        }

        internal override string SettingsName
        {
            // A fixed name replaces the base default of the type's full name.
            get { return "Orders"; }
        }

        internal override Exception LastException
        {
            get { return exLast; }
        }
        #endregion
        #region Private Methods
        private void CheckInitialized()
        {
            if (!bInitialized)
                throw new Exception("The order provider has not yet been intialized");
        }

        /// <summary>
        /// Runs on the thread started by GetProductUpdates. A failure in the download or the
        /// rebuild ends with status Failed and the exception kept in exLast instead of escaping the
        /// thread.
        /// </summary>
        private void GetProductsThread()
        {
            try
            {
                statusUpdates = ProductUpdateStatus.Pending;
				PagePrintProductLoader.DownloadProductUpdates();
				// The dictionary is filled before it replaces the old one, so readers on other
				// threads keep a complete list; a failed rebuild throws and the update fails.
				BuildProjectSpecList();
				statusUpdates = ProductUpdateStatus.UpToDate;
			}
            catch (Exception ex)
            {
                exLast = ex;
                statusUpdates = ProductUpdateStatus.Failed;
            }
            finally
            {
                // Cleared on success and failure alike, so another update can be requested
                // afterward.
                objThread = null;
            }
        }

        //---------------------------------------------------------------------
        private void BuildProjectSpecList()
        {
            // Builds a fresh dictionary of the loader's products keyed by ID; when two products
            // share an ID, the first one seen is kept and later ones are skipped.
            try
            {
                Dictionary<string, ProjectSpec> listNew = new Dictionary<string, ProjectSpec>();

				ProjectSpec[] arySpec = PagePrintProductLoader.Current.GetPagePrintProducts();
                foreach (ProjectSpec objSpec in arySpec)
                {
                    if (listNew.ContainsKey(objSpec.ID) == true)
                        continue;

                    listNew.Add(objSpec.ID, objSpec);
                }
                listPageProducts = listNew;
                statusProducts = ProductInformationStatus.UpToDate;
            }
            catch (Exception ex)
            {
                exLast = ex;
                statusProducts = ProductInformationStatus.Failed;
                // Rethrows so Initialize or the update thread also records the failure, while
                // listPageProducts still holds the previous list.
                throw;
            }
        }

		/// <summary>
		/// True only when the source project has a Pages section, TargetID names a known product
		/// with its own Pages section, and the two sizes agree within tolerance; a failed cast or
		/// lookup is logged and yields false.
		/// </summary>
		private bool IsWorkableProject(ProjectSpec SourceProject, string TargetID)
		{
			try
			{
				UserSectionSpec objPages = (UserSectionSpec)SourceProject.FindSectionByName("Pages");
				if (objPages == null)
					return false;

				if (listPageProducts.ContainsKey(TargetID) == true)
				{
					ProjectSpec objProject = listPageProducts[TargetID];
					UserSectionSpec objTarget = (UserSectionSpec)objProject.FindSectionByName("Pages");
					if (objTarget == null)
						return false;
					return IsWorkablePageSize(objTarget.PageSpec, objPages.PageSpec);
				}
			}
			catch(Exception ex)
			{
				ErrorService.Log(ex);
				return false;
			}

			return false;
		}

		/// <summary>
		/// Returns the first fitting product in the dictionary's enumeration order, so when several
		/// products fit, that order decides which one is returned.
		/// </summary>
		private ProjectSpec GetWorkableProject(ProjectSpec TargetProject)
		{
			try
			{
				UserSectionSpec objPages = (UserSectionSpec)TargetProject.FindSectionByName("Pages");
				if (objPages == null)
					return null;

				foreach (ProjectSpec objProject in listPageProducts.Values)
				{
					UserSectionSpec objTarget = (UserSectionSpec)objProject.FindSectionByName("Pages");
					if (objTarget == null)
						continue;

					// The product's page size is the base for the tolerance, as in IsWorkableProject.
					if (IsWorkablePageSize(objTarget.PageSpec, objPages.PageSpec) == true)
						return objProject;
				}
			}
			catch(Exception ex)
			{
				ErrorService.Log(ex);
				return null;
			}

			return null;
		}

		private ProjectSpec[] GetWorkableProjects(ProjectSpec TargetProject)
		{
			try
			{
				List<ProjectSpec> lstResult = new List<ProjectSpec>();
                foreach (string key in listPageProducts.Keys)
                {
                    if (IsWorkableProject(TargetProject, key) == true)
                        lstResult.Add(listPageProducts[key]);
                }

				return lstResult.ToArray();
			}
			catch(Exception ex)
			{
				ErrorService.Log(ex);
				return new ProjectSpec[0];
			}
		}

		//---------------------------------------------------------------------
		private bool IsWorkablePageSize(PageSpec ProductPage, PageSpec TargetPage)
		{
			try
			{
				// The allowed difference is 4% of each product dimension, checked separately for
				// width and height.
				float TOLERANCE = 0.04F;

				return WithinTolerance(ProductPage.Size, TargetPage.Size, TOLERANCE);
			}
			catch(Exception ex)
			{
				ErrorService.Show(ex);
				return false;
			}
		}

		/// <summary>
		/// SizeA is the base for the tolerance, so the test is not symmetric: with a product width
		/// of 304.8 and a tolerance of 0.04 the limit is 12.192, so a target width of 300
		/// (difference 4.8) passes while 290 (difference 14.8) fails.
		/// </summary>
		private bool WithinTolerance(SizeF SizeA, SizeF SizeB, float Tolerance)
		{
			try
			{
				if(Math.Abs(SizeA.Width - SizeB.Width) > (SizeA.Width*Tolerance))
					return false;
				if(Math.Abs(SizeA.Height - SizeB.Height) > (SizeA.Height*Tolerance))
					return false;

				return true;
			}
			catch(Exception ex)
			{
				ErrorService.Show(ex);
				return false;
			}
		}

        //---------------------------------------------------------------------
        internal void SaveNewXml(string Filename)
        {
            // A failure while writing the file is logged and rethrown to the caller.
            try
            {
                // Writes a ProjectData root with a Projects element holding one ProjectSpec per
                // product, and a Categories element holding, for each category, a Name attribute
                // and one ProjectID child per project. GetProjects requires Initialize and yields
                // no projects unless products are UpToDate.
                XmlDocument xdNew = new XmlDocument();

                XmlElement xmlRoot = xdNew.CreateElement("ProjectData");

                XmlElement xmlProducts = xdNew.CreateElement("Projects");
                foreach (ProjectSpec objSpec in GetProjects().Values)
                {
                    System.Xml.XmlElement xmlNew = xdNew.CreateElement("ProjectSpec");
                    objSpec.SaveToXml(xmlNew);
                    xmlProducts.AppendChild(xmlNew);
                }
                xmlRoot.AppendChild(xmlProducts);
                
                XmlElement xmlCategories = xdNew.CreateElement("Categories");
                foreach (string sCategory in GetCategoryNames())
                {
                    XmlElement xmlCategory = xdNew.CreateElement("Category");
                    xmlCategory.SetAttribute("Name", sCategory);

                    foreach (ProjectSpec objSpec in GetCategoryProjects(sCategory))
                    {
                        XmlElement xmlProject = xdNew.CreateElement("ProjectID");
                        XmlSupport.WriteText(xmlProject, objSpec.ID);

                        xmlCategory.AppendChild(xmlProject);
                    }

                    xmlCategories.AppendChild(xmlCategory);
                }
                xmlRoot.AppendChild(xmlCategories);
                xdNew.AppendChild(xmlRoot);

                xdNew.Save(Filename);

            }
            catch (Exception ex)
            {
                ErrorService.Log(ex);
                throw;
            }
        }


        #endregion
    }
}
