using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    internal class UtilityManager : IDdacUtilityManager
    {
        #region Members

        private readonly IServiceProvider _serviceProvider;

        #endregion

        #region Constructor

        public UtilityManager(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the instance of the DDAC utility of type <typeparamref name="T"/>.
        /// </summary>
        /// <returns>Instance of DDAC utility based on the type <typeparamref name="T"/>.</returns>
        public T GetUtility<T>() where T : IDdacUtility
        {
            // GetService returns null when T is not registered, and this is passed on unchanged.
            // The constructor of PackageDownloadUtility relies on this lookup for its cab and file
            // utilities.
            return _serviceProvider.GetService<T>();
        }

        #endregion
    }
}
