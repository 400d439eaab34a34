/*
 * Lists recommended pairings in a WidgetTableView and reports the user's choice. Clicking a row
 * remembers that row's Tag, and OK raises RaiseSelectedRow with the remembered tag. The header and
 * row lists are supplied by the constructor and passed unchanged to the table.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZalnoRen.MVP.AnimalLactation;
using System;
using System.Collections.Generic;

namespace DorneLor.UI
{
    public class DialogRecommendedCopulation : DialogFragment, IViewRecommendedCopulation
    {
        WidgetTableView tableView;
        View view;
        /// <summary>
        /// This holds a row Tag, not a list position. If no row is clicked before OK, it keeps its
        /// default of 0.
        /// </summary>
        int currentSelectedRow;

        List<ZalnoRen.Domain.TableContentRow> tableContentRows = new List<ZalnoRen.Domain.TableContentRow>();
        List<ZalnoRen.Domain.TableHeaderColumn> tableHeaderColumns = new List<ZalnoRen.Domain.TableHeaderColumn>();

        public event Action<int> RaiseSelectedRow;

        /// <summary>
        /// The lists are kept by reference, and these assignments replace the empty lists created
        /// by the field initializers.
        /// </summary>
        public DialogRecommendedCopulation(List<ZalnoRen.Domain.TableHeaderColumn> tableHeaderColumns, List<ZalnoRen.Domain.TableContentRow> tableContentRows) : base()
        {
            this.tableHeaderColumns = tableHeaderColumns;
            this.tableContentRows = tableContentRows;
        }

        // Build your Alert dialog within the OnCreateDialog method.
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            LayoutInflater inflater = Activity.LayoutInflater;


            view = inflater.Inflate(Resource.Layout.DialogRecommendedCopulation, null);
            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableView);

            tableView.TableHeaderTextColor = Resource.Color.table_content;

            tableView.Initialize(tableHeaderColumns, tableContentRows, null, null);

            tableView.OnRowClick += delegate (int position)
            {
                // The row is looked up through the table's own TableContentRows, and its Tag is
                // stored so that the event reports the row's identifier rather than where it sits
                // on screen.
                currentSelectedRow = tableView.TableContentRows[position].Tag;
            };

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetView(view);
            builder.SetTitle("Anpaarungsvorschläge");
            builder.SetPositiveButton("OK", (s, e) =>
            {                
                RaiseSelectedRow?.Invoke(currentSelectedRow);
            });

            return builder.Create();
        }
    }
}
