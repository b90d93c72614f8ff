// Stand-in for the renderers of Xamarin.Forms' Android platform (Platform, NavigationPageRenderer,
// ShellRenderer, the CollectionView's rows, the alert/prompt/action-sheet dialogs): with no screen to
// draw on, it tracks which page the phone shows, marks it on screen, sends Appearing/Disappearing as
// pages come and go, makes the rows of the lists on screen, and answers dialogs from Phone.Answers,
// printing each one.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs
{
    /// <summary>
    /// Keeps a list of the pages on screen in step with the application. Show hooks the app's
    /// MainPage and modal events, Hook adds navigation, Shell and property events for each page
    /// reached, and every one of them calls Refresh. Update then compares the new chain with the
    /// old one, sending Disappearing to the pages that left and then Appearing to the pages that
    /// arrived. Refresh's refreshing and again flags make navigation started inside Appearing run
    /// as another pass of the loop instead of a nested one. Detach removes every hook, but the
    /// dialog subscriptions stay until ForgetDialogs clears the flag.
    /// </summary>
    public static class Screen
    {
        // Held while the screen shows pages (their Appearing runs under it) and by every main-thread
        // call: like the phone's UI thread, the two never run at the same time.
        internal static readonly object gate = new object();
        static readonly object dialogSubscriber = new object();
        static readonly HashSet<Element> hooked = new HashSet<Element>();
        static readonly Dictionary<ItemsView, Rows> lists = new Dictionary<ItemsView, Rows>();
        static Application app;
        static List<Page> shown = new List<Page>();
        static bool refreshing, again, dialogsSubscribed;

        /// <summary>The page on screen: the innermost page of the top modal or of the main page.</summary>
        public static Page VisiblePage
        {
            get
            {
                lock (gate)
                    return shown.LastOrDefault();
            }
        }

        /// <summary>Shows the application: from now on its pages are tracked.</summary>
        internal static void Show(Application application)
        {
            lock (gate)
            {
                Detach();
                app = application;
                app.PropertyChanged += OnApplicationPropertyChanged;
                app.ModalPushed += OnModal;
                app.ModalPopped += OnModal;
                SubscribeDialogs();
            }
            Refresh();
        }

        /// <summary>Forgets the application and its pages (Phone.Reset).</summary>
        internal static void Detach()
        {
            lock (gate)
            {
                if (app != null)
                {
                    app.PropertyChanged -= OnApplicationPropertyChanged;
                    app.ModalPushed -= OnModal;
                    app.ModalPopped -= OnModal;
                }
                foreach (var page in hooked)
                {
                    page.PropertyChanged -= OnElementPropertyChanged;
                    if (page is NavigationPage navigation)
                    {
                        navigation.Pushed -= OnNavigation;
                        navigation.Popped -= OnNavigation;
                        navigation.PoppedToRoot -= OnNavigation;
                    }
                    if (page is Shell shell)
                        shell.Navigated -= OnShellNavigated;
                    page.DescendantAdded -= OnDescendantAdded;
                }
                hooked.Clear();
                foreach (var rows in lists.Values)
                    rows.Detach();
                lists.Clear();
                shown = new List<Page>();
                app = null;
            }
        }

        internal static void ForgetDialogs()
        {
            dialogsSubscribed = false;
        }

        static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                Refresh();
        }

        static void OnModal(object sender, EventArgs e) => Refresh();

        static void OnNavigation(object sender, NavigationEventArgs e) => Refresh();

        static void OnShellNavigated(object sender, ShellNavigatedEventArgs e) => Refresh();

        static void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage" || e.PropertyName == "CurrentItem" || e.PropertyName == "Detail")
                Refresh();
        }

        /// <summary>Brings the screen up to date with the application's pages.</summary>
        public static void Refresh()
        {
            lock (gate)
            {
                // A page's Appearing may navigate: that change is applied once this one is done.
                if (refreshing)
                {
                    again = true;
                    return;
                }
                refreshing = true;
                try
                {
                    do
                    {
                        again = false;
                        Update();
                    }
                    while (again);
                }
                finally
                {
                    refreshing = false;
                }
            }
        }

        static void Update()
        {
            var chain = VisibleChain();
            var leaving = shown.Where(p => !chain.Contains(p)).Reverse().ToList();
            var arriving = chain.Where(p => !shown.Contains(p)).ToList();
            var oldLeaf = shown.LastOrDefault();
            shown = chain;
            var leaf = chain.LastOrDefault();
            if (leaf != null && leaf != oldLeaf)
                Phone.Print("page: " + Describe(leaf));
            foreach (var page in chain)
            {
                Hook(page);
                MarkOnScreen(page);
                ShowLists(page);
            }

            foreach (var page in leaving)
            {
                // A Shell counts its modal page as its current page: its Disappearing would reach
                // the page now shown.
                if (page is IPageContainer<Page> container && chain.Contains(container.CurrentPage))
                    continue;
                page.SendDisappearing();
            }
            foreach (var page in arriving)
                page.SendAppearing();
        }

        // The pages on screen, from the window's page to the innermost one.
        static List<Page> VisibleChain()
        {
            var chain = new List<Page>();
            var page = app?.MainPage;
            if (page == null)
                return chain;
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0)
                page = modals[modals.Count - 1];
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = Inner(page);
            }
            return chain;
        }

        static Page Inner(Page page)
        {
            if (page is Shell shell)
            {
                // A renderer creates the shown ShellContent's page from its template; it follows the
                // shown item and section as they change.
                var item = shell.CurrentItem;
                var section = item?.CurrentItem;
                var content = section?.CurrentItem;
                if (item != null)
                    Hook(item);
                if (section != null)
                    Hook(section);
                if (content != null)
                    ((IShellContentController)content).GetOrCreateContent();
                return shell.CurrentPage;
            }
            if (page is IPageContainer<Page> container)
                return container.CurrentPage;
            if (page is FlyoutPage flyout)
                return flyout.Detail;
            return null;
        }

        static void Hook(Element page)
        {
            if (!hooked.Add(page))
                return;
            page.PropertyChanged += OnElementPropertyChanged;
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += OnNavigation;
                navigation.Popped += OnNavigation;
                navigation.PoppedToRoot += OnNavigation;
            }
            if (page is Shell shell)
                shell.Navigated += OnShellNavigated;
            if (page is Page)
                page.DescendantAdded += OnDescendantAdded;
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            lock (lists)
                if (shown.Contains(sender))
                    ShowLists(e.Element);
        }

        // The lists (CollectionView) within an element on screen get their rows.
        static void ShowLists(Element element)
        {
            lock (lists)
            {
                if (element is ItemsView list && !lists.ContainsKey(list))
                    lists[list] = new Rows(list);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                ShowLists(child);
        }

        /// <summary>
        /// A list's rows, one for each item of its ItemsSource, made from its ItemTemplate and kept up
        /// with the items. As Android's list does (TemplatedItemViewHolder.Bind), a row is given its
        /// item before it joins the list.
        /// </summary>
        class Rows
        {
            readonly ItemsView list;
            readonly List<View> rows = new List<View>();
            INotifyCollectionChanged source;

            public Rows(ItemsView list)
            {
                this.list = list;
                list.PropertyChanged += OnListPropertyChanged;
                Fill();
            }

            public void Detach()
            {
                list.PropertyChanged -= OnListPropertyChanged;
                if (source != null)
                    source.CollectionChanged -= OnCollectionChanged;
            }

            void OnListPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(ItemsView.ItemsSource) || e.PropertyName == nameof(ItemsView.ItemTemplate))
                    Fill();
            }

            void Fill()
            {
                lock (lists)
                {
                    foreach (var row in rows)
                        list.RemoveLogicalChild(row);
                    rows.Clear();
                    if (source != null)
                        source.CollectionChanged -= OnCollectionChanged;
                    source = list.ItemsSource as INotifyCollectionChanged;
                    if (source != null)
                        source.CollectionChanged += OnCollectionChanged;
                    // Every item gets its row as soon as the list is filled, whereas Android's
                    // RecyclerView creates views only for the rows scrolled into sight, so rows
                    // here exist even for items that would be off screen.
                    foreach (var item in list.ItemsSource?.Cast<object>().ToList() ?? new List<object>())
                        Add(item);
                }
            }

            void Add(object item)
            {
                // No template, or one left empty in the page: nothing to make.
                var template = list.ItemTemplate?.SelectDataTemplate(item, list);
                if (((IDataTemplate)template)?.LoadTemplate == null)
                    return;
                var row = (View)template.CreateContent();
                row.BindingContext = item;
                list.AddLogicalChild(row);
                rows.Add(row);
            }

            void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                lock (lists)
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        foreach (var item in e.NewItems)
                            Add(item);
                    }
                    else if (e.Action == NotifyCollectionChangedAction.Remove)
                    {
                        foreach (var item in e.OldItems)
                        {
                            var row = rows.FirstOrDefault(r => Equals(r.BindingContext, item));
                            if (row != null)
                            {
                                rows.Remove(row);
                                list.RemoveLogicalChild(row);
                            }
                        }
                    }
                    else
                        Fill();
                }
            }
        }

        // The page and the elements around it have a renderer now: Page.DisplayAlert needs it.
        static void MarkOnScreen(Page page)
        {
            for (Element element = page; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsPlatformEnabled)
                    visual.IsPlatformEnabled = true;
            }
        }

        static string Describe(Page page) => page.GetType().Name + " \"" + page.Title + "\"";

        static void SubscribeDialogs()
        {
            if (dialogsSubscribed)
                return;
            dialogsSubscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(dialogSubscriber, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, PromptArguments>(dialogSubscriber, Page.PromptSignalName, OnPrompt);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(dialogSubscriber, Page.ActionSheetSignalName, OnActionSheet);
        }

        static string Buttons(params string[] buttons) =>
            string.Join(" ", buttons.Where(b => b != null).Select(b => "[" + b + "]"));

        static void OnAlert(Page page, AlertArguments args)
        {
            // A real dialog waits for the user to tap one of its buttons; here the result is set
            // at once from the next queued answer, and an answer that names neither button faults
            // the task instead.
            string answer = args.Accept ?? args.Cancel;
            if (Phone.TryTakeAnswer(out var queued))
                answer = queued;
            Phone.Print("alert: \"" + args.Title + "\" \"" + args.Message + "\" " + Buttons(args.Accept, args.Cancel) + " -> " + answer);
            if (answer != null && answer == args.Accept)
                args.SetResult(true);
            else if (answer == args.Cancel)
                args.SetResult(false);
            else
                args.Result.TrySetException(new InvalidOperationException("The alert has no button \"" + answer + "\""));
        }

        static void OnPrompt(Page page, PromptArguments args)
        {
            string answer = null;
            if (Phone.TryTakeAnswer(out var queued))
                answer = queued;
            Phone.Print("prompt: \"" + args.Title + "\" \"" + args.Message + "\" " + Buttons(args.Accept, args.Cancel)
                + " -> " + (answer == null ? "cancel" : "\"" + answer + "\""));
            args.SetResult(answer);
        }

        static void OnActionSheet(Page page, ActionSheetArguments args)
        {
            var buttons = new List<string> { args.Destruction };
            buttons.AddRange(args.Buttons ?? Enumerable.Empty<string>());
            buttons.Add(args.Cancel);
            string answer = args.Cancel;
            if (Phone.TryTakeAnswer(out var queued))
                answer = queued;
            Phone.Print("action sheet: \"" + args.Title + "\" " + Buttons(buttons.ToArray()) + " -> " + answer);
            if (answer == null || buttons.Contains(answer))
                args.SetResult(answer);
            else
                args.Result.TrySetException(new InvalidOperationException("The action sheet has no button \"" + answer + "\""));
        }
    }
}
