namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    using Norvano.VW.RT.Web.Core;

    /// <summary>
    /// Class VWSumAggregatorFactory.
    /// </summary>
    internal sealed class VWSumAggregatorFactory : IVWAggregatorFactory
    {
        /// <summary>
        /// The _view name
        /// </summary>
        private string _viewName = string.Empty;

        /// <summary>
        /// Gets the type of the aggregator.
        /// </summary>
        /// <value>The type of the aggregator.</value>
        public VWAggregatorType AggregatorType
        {
            get
            {
                return VWAggregatorType.Sum;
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
        /// Initializes a new instance of the <see cref="VWSumAggregatorFactory"/> class.
        /// </summary>
        /// <param name="viewName">Name of the view.</param>
        public VWSumAggregatorFactory(string viewName)
        {
            _viewName = viewName;
        }

        /// <summary>
        /// Creates this instance.
        /// </summary>
        /// <returns>IVWAggregator.</returns>
        public IVWAggregator Create()
        {
            return new VWSumAggregator(_viewName);
        }
    }
}
