/*
 * Starts the Caliburn.Micro application with MainViewModel as the root and resolves every service
 * through a Ninject kernel. The constructor adds binding conventions for numeric spinner-style
 * controls. Configure widens Caliburn's named-element lookup so that controls inside a Fluent
 * ribbon's groups also take part in convention binding, then creates the kernel. GetInstance,
 * GetAllInstances and BuildUp all use that kernel, and OnExit disposes it.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Fluent;
using Ninject;
using Jaldalix.WireBender.IoC;
using Jaldalix.WireBender.ViewModels;
using ResolutionExtensions = Ninject.ResolutionExtensions;
using VisualTreeHelper = System.Windows.Media.VisualTreeHelper;
using Application = System.Windows.Application;
using DependencyObject = System.Windows.DependencyObject;
using FrameworkElement = System.Windows.FrameworkElement;
using ContentControl = System.Windows.Controls.ContentControl;


namespace Jaldalix.WireBender
{
    public class AppBootstrapper : Bootstrapper<MainViewModel>
    {
        /// <summary>
        /// Holds Caliburn's lookup as it was before Configure replaced it; both the new lookup and
        /// the ribbon walk call through it.
        /// </summary>
        private Func<DependencyObject, IEnumerable<FrameworkElement>> _defaultElementLookup;
        private IKernel _kernel;

        public AppBootstrapper()
        {
            // Each convention binds the control's Value property by default and uses its
            // ValueChanged event as the default action trigger.
            ConventionManager.AddElementConvention<Xceed.Wpf.Toolkit.DoubleUpDown>(Xceed.Wpf.Toolkit.DoubleUpDown.ValueProperty, "Value", "ValueChanged");
            ConventionManager.AddElementConvention<Xceed.Wpf.Toolkit.IntegerUpDown>(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, "Value", "ValueChanged");
            ConventionManager.AddElementConvention<Spinner>(Spinner.ValueProperty, "Value", "ValueChanged");
            ConventionManager.AddElementConvention<StatusBarItem>(StatusBarItem.ValueProperty, "Value", "ValueChanged");
        }

        protected override void Configure()
        {
            // Saved before the swap because calling BindingScope.GetNamedElements inside the
            // lambda would call the lambda itself without end.
            _defaultElementLookup = BindingScope.GetNamedElements;
            BindingScope.GetNamedElements = element =>
            {
                var elements = new List<FrameworkElement>();
                elements.AddRange(_defaultElementLookup(element));

                // Only the first ribbon found is searched, and its names are added after the
                // default results.
                var ribbon = LookForRibbon(element);
                if (ribbon != null)
                    AppendRibbonNamedItem(ribbon, elements);
                return elements;
            };
            _kernel = new StandardKernel(new ConfigurationModule());
        }

        /// <summary>
        /// Depth-first search that returns the first Ribbon it meets, or null if there is none. A
        /// ContentControl whose Content is a DependencyObject is followed into that content only,
        /// skipping its visual children. Otherwise children are visited in index order, and each
        /// child is tested before its own subtree.
        /// </summary>
        private Ribbon LookForRibbon(DependencyObject element)
        {
            var contentControl = element as ContentControl;
            if (contentControl != null && contentControl.Content is DependencyObject)
                return LookForRibbon((DependencyObject)contentControl.Content);

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var ribbon = child as Ribbon;
                if (ribbon != null)
                    return ribbon;

                ribbon = LookForRibbon(child);
                if (ribbon != null)
                    return ribbon;
            }

            return null;
        }

        private void AppendRibbonNamedItem(Ribbon ribbon, List<FrameworkElement> namedElements)
        {
            foreach (var tab in ribbon.Tabs)
            {
                // Every group of every tab is searched with the default lookup, and its results
                // are appended to the list.
                foreach (var group in tab.Groups)
                    namedElements.AddRange(_defaultElementLookup((DependencyObject)group));
            }
        }


        protected override void OnExit(object sender, EventArgs e)
        {
            // The kernel is disposed before the base exit handling runs.
            _kernel.Dispose();
            base.OnExit(sender, e);
        }

        protected override object GetInstance(Type service, string key)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            // The key is not used; resolution goes by service type alone.
            return ResolutionExtensions.Get(_kernel, service);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return ResolutionExtensions.GetAll(_kernel, service);
        }

        protected override void BuildUp(object instance)
        {
            _kernel.Inject(instance);
        }
    }
}
