/*
 * Shows one record as eleven editable text boxes, and lets a presenter read and write each value
 * through string properties that map straight onto the boxes' text. OnCreateView inflates and
 * caches the layout, looks the boxes up and only then raises MyViewCreated, so listeners can use
 * the properties. The presenter arrives through onAttach and is called when the back menu action
 * is picked, so onAttach must run before that menu is used.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.BullDetails;

namespace DorneLor.UI
{
  /// <summary>
  /// Tells the Xamarin linker to keep every member, including those reached only through the view
  /// interface.
  /// </summary>
  [Android.Runtime.Preserve(AllMembers = true)]
  class FragmentBullDetails : Fragment, IBullDetailsView
  {
    /// <summary>
    /// Root of the inflated layout, kept across OnCreateView calls so the same view tree is
    /// returned each time.
    /// </summary>
    private View view;

    private EditText editTextName;
    private EditText editTextNumber;
    private EditText editTextFather;
    private EditText editTextMotherFather;
    private EditText editTextBreed;
    private EditText editTextTestBull;
    private EditText editTextPrice;
    private EditText editTextStockFree;
    private EditText editTextStockPrepaid;
    private EditText editTextInseminationAmount;
    private EditText editTextInseminationDate;

    // Our implementation of IcallbacksToView
    private IBullDetailsPresenter presenterCallbacks = null;
    public event Action MyViewCreated;

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      // Without this the framework would not call OnCreateOptionsMenu or OnOptionsItemSelected for
      // this fragment.
      SetHasOptionsMenu(true);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      // Only the first call inflates; later calls reuse the tree but still repeat the lookups
      // below, so the fields always point into the returned view.
      if (view == null)
      {
        // attachToRoot is false because the framework adds the returned view to the container
        // itself; the container only supplies layout parameters.
        view = inflater.Inflate(Resource.Layout.fragment_bulldetails, container, false);
      }

      // Find elements in layout
      editTextNumber = view.FindViewById<EditText>(Resource.Id.editTextNumber);
      editTextName = view.FindViewById<EditText>(Resource.Id.editTextName);
      editTextFather = view.FindViewById<EditText>(Resource.Id.editTextFather);
      editTextMotherFather = view.FindViewById<EditText>(Resource.Id.editTextMotherFather);
      editTextBreed = view.FindViewById<EditText>(Resource.Id.editTextBreed);
      editTextTestBull = view.FindViewById<EditText>(Resource.Id.editTextTestBull);
      editTextPrice = view.FindViewById<EditText>(Resource.Id.editTextPrice);
      editTextStockFree = view.FindViewById<EditText>(Resource.Id.editTextStockFree);
      editTextStockPrepaid = view.FindViewById<EditText>(Resource.Id.editTextStockPrepaid);
      editTextInseminationAmount = view.FindViewById<EditText>(Resource.Id.editTextInseminationAmount);
      editTextInseminationDate = view.FindViewById<EditText>(Resource.Id.editTextInseminationDate);

      // Invoke the created-event
      if (MyViewCreated != null)
        MyViewCreated();

      return view;
    }

    public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
    {
      inflater.Inflate(Resource.Menu.mainmenu_bulldetails, menu);
      base.OnCreateOptionsMenu(menu, inflater);
    }

    /// <summary>
    /// Runs the base handling first, then forwards only the back action; every item, matched or
    /// not, is reported as handled by returning true.
    /// </summary>
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      base.OnOptionsItemSelected(item);
      var id = item.ItemId;
      if (id == Resource.Id.action_back)
      {
        // Relies on onAttach having stored the presenter before the menu is used.
        presenterCallbacks.OnBackToBullSelection();
      }
      return true;
    }

    /// <summary>
    /// Each property below passes straight through to its text box: the getter returns the current
    /// text and the setter replaces it, so all of them need OnCreateView to have run first.
    /// </summary>
    public string Number
    {
      get { return editTextNumber.Text; }
      set { editTextNumber.Text = value; }
    }
    public string Name
    {
      get { return editTextName.Text; }
      set { editTextName.Text = value; }
    }
    public string Father
    {
      set { editTextFather.Text = value; }
      get { return editTextFather.Text; }
    }
    public string MotherFather
    {
      set { editTextMotherFather.Text = value; }
      get { return editTextMotherFather.Text; }
    }
    public string Breed
    {
      set { editTextBreed.Text = value; }
      get { return editTextBreed.Text; }
    }
    public string TestBull
    {
      set { editTextTestBull.Text = value; }
      get { return editTextTestBull.Text; }
    }
    public string Price
    {
      set { editTextPrice.Text = value; }
      get { return editTextPrice.Text; }
    }
    public string StockFree
    {
      set { editTextStockFree.Text = value; }
      get { return editTextStockFree.Text; }
    }
    public string StockPrepaid
    {
      set { editTextStockPrepaid.Text = value; }
      get { return editTextStockPrepaid.Text; }
    }
    public string InseminationAmount
    {
      set { editTextInseminationAmount.Text = value; }
      get { return editTextInseminationAmount.Text; }
    }
    public string InseminationDate
    {
      set { editTextInseminationDate.Text = value; }
      get { return editTextInseminationDate.Text; }
    }

    /// <summary>
    /// Only stores the presenter; no widget events are subscribed here, and the back action is the
    /// only caller.
    /// </summary>
    public void onAttach(IBullDetailsPresenter presenter)
    {
      presenterCallbacks = presenter;
    }
  }
}
