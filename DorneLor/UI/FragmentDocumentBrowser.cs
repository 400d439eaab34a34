/*
 * Lists file documents and lets the user pick one or go back. OnCreateView finds the toolbar and
 * the list and raises MyViewCreated. onAttach then stores the presenter and subscribes to list
 * clicks, which forward only the clicked position. ShowFileDocumentList builds the list contents,
 * and SetPath shows the current path as the toolbar title.
 */
using Android.OS;
using Android.Views;
using ZalnoRen.MVP.MvpInterfaces;
using System;
using DorneLor.Data;
using DorneLor.Helpers;
using DorneLor.Resources;
using Android.Support.V7.Widget;
using Android.App;
using Android.Widget;
using ZalnoRen.MVP.DocumentBrowser;
using System.Collections.Generic;
using ZalnoRen.Domain;

namespace DorneLor.UI
{
    public class FragmentDocumentBrowser : Fragment, IDocumentBrowserView
    {
        View view;

		private Android.Support.V7.Widget.Toolbar toolbarOptions;
        ListView listView;

        IDocumentBrowserPresenter _presenter;

        public event Action MyViewCreated;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Required so the fragment's menu is inflated and its Cancel item reaches
            // OnOptionsItemSelected.
            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.FragmentDocumentBrowser, container, false);
            }
            toolbarOptions = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarOptions);
            listView = view.FindViewById<ListView>(Resource.Id.listViewDocuments);
            if (this.MyViewCreated != null)
                this.MyViewCreated();

            return view;
        }


        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.FragmentDocumentBrowserMenu, menu);
			base.OnCreateOptionsMenu(menu, inflater);
        }


		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			base.OnOptionsItemSelected(item);

			Int32 id = item.ItemId;
			switch (id)
			{ 
				case Resource.Id.action_Cancel:
                   // Cancel is the only item handled; every item still returns true.
                   _presenter.OnNavigateBack();
					break;
				default:
					break;
			}
			return true;
		}



        public void ShowFileDocumentList(List<FileDocument> documents)
        {            
           
            // Each call builds a new adapter over the given list and replaces the previous one;
            // the Activity is used as the adapter's context, so the fragment must be attached.
            AdapterFileDocuments adapter = new AdapterFileDocuments(this.Activity, documents);

            listView.Adapter = adapter;
        }

        public void onAttach(IDocumentBrowserPresenter presenter)
        {
            _presenter = presenter;

            listView.ItemClick += listView_ItemClick;
        }

        void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {           
            // Only the position is passed, so the presenter has to index the same list it last
            // handed to ShowFileDocumentList.
            _presenter.OnFileSelection(e.Position);
        }

        public void SetPath(string path)
        {
            toolbarOptions.Title = path;
        }
    }
}
