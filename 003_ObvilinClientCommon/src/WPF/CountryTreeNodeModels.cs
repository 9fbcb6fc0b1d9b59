namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using ActiproSoftware.Windows.Data.Filtering;
    using Obvilin.ClientCommon.Core;

    // The nodes of the country trees in CountrySelector and CountryMultiSelector: categories
    // (continents and their groups) and countries that can be checked.

    public abstract class TreeNodeModelBase
    {
        public abstract string FullName { get; }
    }

    public class CountrySelectorCountryCategoryTreeNodeModel : TreeNodeModelBase
    {
        public CountrySelectorCountryCategoryTreeNodeModel(CountryCategoryInfo category)
            : this(category.Name, KeepWhen(category.Level),
                category.SubCategories.Select(c => (TreeNodeModelBase)new CountrySelectorCountryCategoryTreeNodeModel(c))
                    .Concat(category.Countries.Select(c => new CountrySelectorCountryTreeNodeModel(c))).ToArray())
        {
        }

        public CountrySelectorCountryCategoryTreeNodeModel(string categoryName, CategoryDepth keepWhenDepth, TreeNodeModelBase[] children)
        {
            CategoryName = categoryName;
            KeepWhenDepth = keepWhenDepth;
            Children = children;
        }

        /// <summary>
        /// The least view depth at which a category of this level stays a node: the whole tree
        /// always, continents from one level, their groups from two.
        /// </summary>
        internal static CategoryDepth KeepWhen(CountryCategoryInfoLevel level)
        {
            return level == CountryCategoryInfoLevel.ContinentGroup ? CategoryDepth.Flat
                : level == CountryCategoryInfoLevel.Continent ? CategoryDepth.OneLevel : CategoryDepth.TwoLevels;
        }

        public string CategoryName { get; private set; }
        public CategoryDepth KeepWhenDepth { get; private set; }
        public TreeNodeModelBase[] Children { get; private set; }
        public override string FullName { get { return CategoryName; } }
    }

    public class CountrySelectorCountryTreeNodeModel : TreeNodeModelBase, INotifyPropertyChanged
    {
        private bool _isChecked;

        public CountrySelectorCountryTreeNodeModel(CountryInfo country)
        {
            CountryCode = country.CountryCode;
            CountryName = country.CountryName;
        }

        /// <summary>
        /// A copy for another tree, unchecked.
        /// </summary>
        public CountrySelectorCountryTreeNodeModel(CountrySelectorCountryTreeNodeModel original)
        {
            CountryCode = original.CountryCode;
            CountryName = original.CountryName;
        }

        public string CountryCode { get; private set; }
        public string CountryName { get; private set; }
        public override string FullName { get { return CountryName; } }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public abstract class TreeNodeMultiSelectorModelBase
    {
        public abstract string FullName { get; }

        /// <summary>
        /// Nodes of one kind (countries, or categories of one level) share it.
        /// </summary>
        public abstract int DepthID { get; }

        /// <summary>
        /// Hands each country in this node (itself, for a country) to contribute.
        /// </summary>
        public abstract void ContributeContainedCountries(Action<CountryMultiSelectorCountryTreeNodeModel> contribute);
    }

    public class CountryMultiSelectorCountryCategoryTreeNodeModel : TreeNodeMultiSelectorModelBase
    {
        public CountryMultiSelectorCountryCategoryTreeNodeModel(CountryCategoryInfo category)
            : this(category.Name, (MultiSelectorCategoryDepth)CountrySelectorCountryCategoryTreeNodeModel.KeepWhen(category.Level),
                category.SubCategories.Select(c => (TreeNodeMultiSelectorModelBase)new CountryMultiSelectorCountryCategoryTreeNodeModel(c))
                    .Concat(category.Countries.Select(c => new CountryMultiSelectorCountryTreeNodeModel(c))).ToArray())
        {
        }

        public CountryMultiSelectorCountryCategoryTreeNodeModel(string categoryName, MultiSelectorCategoryDepth keepWhenDepth, TreeNodeMultiSelectorModelBase[] children)
        {
            CategoryName = categoryName;
            KeepWhenDepth = keepWhenDepth;
            Children = children;
        }

        public string CategoryName { get; private set; }
        public MultiSelectorCategoryDepth KeepWhenDepth { get; private set; }
        public TreeNodeMultiSelectorModelBase[] Children { get; private set; }
        public override string FullName { get { return CategoryName; } }
        public override int DepthID { get { return (int)KeepWhenDepth; } }

        public override void ContributeContainedCountries(Action<CountryMultiSelectorCountryTreeNodeModel> contribute)
        {
            foreach (var child in Children)
                child.ContributeContainedCountries(contribute);
        }
    }

    public class CountryMultiSelectorCountryTreeNodeModel : TreeNodeMultiSelectorModelBase, INotifyPropertyChanged
    {
        private bool _isChecked;

        public CountryMultiSelectorCountryTreeNodeModel(CountryInfo country)
        {
            CountryCode = country.CountryCode;
            CountryName = country.CountryName;
        }

        /// <summary>
        /// A copy for another tree, unchecked.
        /// </summary>
        public CountryMultiSelectorCountryTreeNodeModel(CountryMultiSelectorCountryTreeNodeModel original)
        {
            CountryCode = original.CountryCode;
            CountryName = original.CountryName;
        }

        public string CountryCode { get; private set; }
        public string CountryName { get; private set; }
        public override string FullName { get { return CountryName; } }
        public override int DepthID { get { return (int)MultiSelectorCategoryDepth.TwoLevels + 1; } }

        public override void ContributeContainedCountries(Action<CountryMultiSelectorCountryTreeNodeModel> contribute)
        {
            contribute(this);
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The search-text filter of the multi-selector's trees.
    /// </summary>
    public class MultiSelectorDataFilter : DataFilter
    {
    }
}
