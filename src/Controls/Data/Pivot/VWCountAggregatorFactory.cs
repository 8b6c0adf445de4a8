namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    using Norvano.VW.RT.Web.Core;

    /// <summary>
    /// Class VWCountAggregatorFactory.
    /// </summary>
    internal sealed class VWCountAggregatorFactory : IVWAggregatorFactory
    {
        /// <summary>
        /// The _view name
        /// </summary>
        private string _viewName = string.Empty;

        #region IVWAggregatorFactory Members

        /// <summary>
        /// Gets the type of the aggregator.
        /// </summary>
        /// <value>The type of the aggregator.</value>
        public VWAggregatorType AggregatorType
        {
            get
            {
                return VWAggregatorType.Count;
            }
        }

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>The name of the view.</value>
        public string ViewName
        {
            get
            {
                return _viewName;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VWCountAggregatorFactory"/> class.
        /// </summary>
        /// <param name="viewName">Name of the view.</param>
        public VWCountAggregatorFactory(string viewName)
        {
            _viewName = viewName;
        }

        /// <summary>
        /// Creates this instance.
        /// </summary>
        /// <returns>IVWAggregator.</returns>
        public IVWAggregator Create()
        {
            // Each call returns a new aggregator, so counts never carry over between builds.
            return new VWCountAggregator(_viewName);
        }

        #endregion
    }
}
