/*
 * Defines the base for order providers: every member except Settings has a default that does
 * nothing or returns an empty result, so a subclass overrides only what it supports. Callers go
 * through Initialize before the query and order members, and read LastException after a failure.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Obvivia.Interfaces.OrderProvider;

namespace Obvivia.Reseller.SOLVATEC
{
    internal abstract class InternalProvider
    {
        internal abstract XmlElement Settings
        {
            get;
            set;
        }

        internal virtual void Initialize(string LocalDataFolder)
        {
        }

        internal virtual void GetProductUpdates()
        {
        }

        internal virtual ProductUpdateStatus ProductUpdateStatus
        {
            get { return ProductUpdateStatus.ClientIdle; }
        }

        internal virtual Dictionary<string, ProjectSpec> GetProjects()
        {
            return new Dictionary<string, ProjectSpec>();
        }

        public virtual string[] GetCategoryNames()
        {
            return new string[0];
        }

        public virtual string[] GetCategoryProjectIDs(string CategoryName)
        {
            return new string[0];
        }

        public virtual ProjectSpec[] GetCategoryProjects(string CategoryName)
        {
            return new ProjectSpec[0];
        }

        internal virtual bool CanOrder(ProjectSpec TargetProject)
        {
            return false;
        }

        internal virtual ProjectSpec[] GetOrderProjectOptions(ProjectSpec TargetProject)
        {
            return new ProjectSpec[0];
        }

        /// <summary>
        /// The default reports success while leaving both outputs null, so a caller that gets true
        /// must still check BuildProject and BuildOrder before using them.
        /// </summary>
        internal virtual bool PrepareOrder(ProjectSpec TargetProject, string TargetID, out ProjectSpec BuildProject, out OrderWrapperEx BuildOrder)
        {
            BuildProject = null;
            BuildOrder = null;
            return true;
        }

        internal virtual bool Order(OrderWrapperEx TargetOrder)
        {
            return false;
        }

        internal virtual string SettingsName
        {
            // Defaults to the subclass's full type name, so each provider gets a distinct settings
            // name unless it overrides this.
            get { return GetType().FullName; }
        }

        internal virtual Exception LastException
        {
            get { return null; }
        }

        protected InternalProvider()
        {
        }
    }
}
