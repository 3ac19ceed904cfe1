/*
 * Batch-converts folders of DWG drawings into Revit family files. Execute checks the family
 * template and loads the parameter rule CSV. It then asks the user for project folders and an
 * attribute CSV, calls try_process_directory for each folder, and collects each folder's log and
 * failure into one summary. For each .dwg in a folder's blocks subfolder, try_process_directory
 * creates a family from the template and imports the drawing into the view named View 1. It sets
 * family parameters, adds a text parameter for each CSV header and saves the result into the rfas
 * subfolder. The parameter rules decide each header's group and whether it is a type or an
 * instance parameter.
 */
namespace ixdetro
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    using Telvotro_Lib;

   

    /// <summary>
    /// Manual transaction mode lets try_process_directory open its own Transaction on each new
    /// family document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class main : IExternalCommand
    {
        private const string template_path = "C:\\ProgramData\\Autodesk\\RVT 2019\\Family Templates\\English\\Metric Generic Model.rft";
        private const string csv_param_rule_path = "C:\\Users\\jdoe\\Desktop\\demo\\demo_information_sheet\\mel_revit_params_rule.csv";

        public Result Execute(
        ExternalCommandData commandData,
        ref string message,
        ElementSet elements)
        {
            Log_Handler logger = new Log_Handler();

            // Checked before any dialog is shown, so the user picks nothing when the template is
            // absent.
            if (!File.Exists(template_path))
            {
                TaskDialog.Show("Error", "template file is missing");
                return Result.Failed;
            }

            Param_Rule_Result param_rules = new Param_Rule_Result();
            // The result is only logged and processing continues either way; for a header with no
            // matching rule, get_param_category gives PG_DATA and is_type_parameter gives false.
            bool ret=param_rules.try_parse_param_rules(csv_param_rule_path);
            logger.log_msg( String.Format("creating parameter rules : {0}", ret));

            UIApplication uiapp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;


            IEnumerable<string> dwg_dirs = null;
            // Several folders may be chosen; each is treated as a project folder holding a blocks
            // subfolder of .dwg files.
            if (!IO_Handler.try_select_directories(out dwg_dirs))
            {
                message = "Error selecting the folder with dwgs";
                return Result.Failed;
            }
         

            string selected_csv = "";
            // The headers of this file, as read by Csv_Handler.get_headers, become the names of
            // text parameters added to each family.
            if (!IO_Handler.try_select_a_file(out selected_csv))
            {
                TaskDialog.Show("Error", "attributes file is missing");
                return Result.Failed;
            }

            

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            
            string error_msg = string.Empty;
            foreach (string project_dir in dwg_dirs)
            {
                logger.log_msg( String.Format("process {0}\n", project_dir));

                // This instance is replaced through the out parameter, because
                // try_process_directory always assigns its own logger.
                Log_Handler logger_per_sub_dir = new Log_Handler();
                // create_att is true and a fresh settings_compilation_result is passed, so all its
                // flags are false: family types keep the drawing's file name and no OmniClass code
                // is set.
                bool ok = try_process_directory(app, template_path, project_dir, true, selected_csv,new settings_compilation_result(),param_rules, out logger_per_sub_dir);

                

                // A folder is reported as failed when try_process_directory returns false, which
                // happens when "blocks" is missing, "rfas" cannot be emptied or a drawing fails.
                if( !ok)
                    error_msg += string.Format(
                    "\n\t{0}",
                    Path.GetFileName(project_dir)
                    );

                // Each folder's log goes to the main logger once that folder finishes, whether or
                // not it succeeded.
                logger.log_msgs(logger_per_sub_dir);
            }

            stopWatch.Stop();


            // Integer division truncates, so 2999 ms is reported as 2 seconds.
            string stat = String.Format("Operation Finished : {0} seconds", stopWatch.ElapsedMilliseconds / 1000);
            if (error_msg != string.Empty)
            {
                stat += string.Format(
                    "\nFailed : {0} ",
                    error_msg
                    );
            }

            string path = "";
            logger.save_log_to_desktop("debug_dwg_to_rfa.txt",out path);

            TaskDialog.Show("Result", stat);
            // Succeeded is returned even when folders failed; those folders are listed only in the
            // dialog text.
            return Result.Succeeded;
        }

        public bool try_process_directory( Autodesk.Revit.ApplicationServices.Application app, string template, string project_dir, bool create_att,string data_path, settings_compilation_result settings,Param_Rule_Result param_rules, out Log_Handler logger)
        {
            // Assigned before the early returns, as an out parameter must be, so the caller always
            // receives a logger, which is empty when the blocks or rfas check fails.
            logger = new Log_Handler();

            string blocks_location_dir = System.IO.Path.Combine(project_dir, "blocks");
            if (!System.IO.Directory.Exists(blocks_location_dir))
                return false;

            string rfas_location = Path.Combine(project_dir, "rfas");
            if (!IO_Handler.try_get_a_empty_directory(rfas_location))
                return false;

            // Only .dwg files directly in blocks are taken; its subfolders are not searched.
            string[] dwgs = System.IO.Directory.GetFiles(blocks_location_dir, "*.dwg");

            DWGImportOptions dwg_opt = new DWGImportOptions();
            dwg_opt.AutoCorrectAlmostVHLines = true;
            dwg_opt.ColorMode = ImportColorMode.Inverted;


            List<string> attribute_headers = null;
            if (create_att)
            {
                attribute_headers = Csv_Handler.get_headers(data_path);
            }
            // The set drops duplicate headers so each name is added once; with create_att false it
            // stays null and no header parameters are made.
            HashSet<string> att_to_creat = attribute_headers == null ? null : new HashSet<string>(attribute_headers);
            if (att_to_creat != null)
            {
                att_to_creat.RemoveWhere(x => String.IsNullOrWhiteSpace(x));  // remove empty , white space values
            }

            bool all_drawings_ok = true;
            foreach (var dwg_path in dwgs)
            {
                logger.log_msg(String.Format("process {0}",dwg_path));
                string dwg = System.IO.Path.GetFileNameWithoutExtension(dwg_path);
                string rfa_ext_name = dwg + ".rfa";
            
                string save_rfa_path = Path.Combine(rfas_location, rfa_ext_name);

                // Each drawing gets a fresh family document from the template, which is closed at
                // the end of the loop.
                Autodesk.Revit.DB.Document document = app.NewFamilyDocument(template);
                ElementId FamilySymbolId = null;

                FilteredElementCollector fec = new FilteredElementCollector(document);

                ICollection<ElementId> fec_ids
                  = fec.OfClass(typeof(View))
                    .ToElementIds();

                foreach (ElementId id in fec_ids)
                {
                    View v = document.GetElement(id) as View;
                    // The drawing is placed only in a view named exactly View 1; if the template
                    // has none, nothing is imported or saved for this drawing, and it still counts
                    // as OK.
                    if (v.Name == "View 1")
                    {

                        using (Transaction t = new Transaction(document, "loadacad"))
                        {
                            t.Start();
                            FailureHandlingOptions fho = t.GetFailureHandlingOptions();
                            // WarningDiscard is attached so warnings raised when the transaction
                            // ends don't stop the batch, and errors roll it back.
                            fho.SetClearAfterRollback(true);
                            WarningDiscard preprocessor = new WarningDiscard();
                            fho.SetFailuresPreprocessor(preprocessor);
                            t.SetFailureHandlingOptions(fho);

                            try
                            {

                                string f_type_name = dwg;

                                if (settings.set_family_type_name)
                                {
                                    f_type_name = settings.family_type_name;
                                }

                                string pre_i = settings.is_prefix ? settings.family_type_name_prefix : "";
                                string pos_i = settings.is_postfix ? settings.family_type_name_postfix : "";
                                // Example: with prefix A_ and postfix _v2 set, drawing chair gives
                                // type A_chair_v2, the same composition as
                                // settings_compilation_result.get_family_type_name.
                                f_type_name = pre_i+ f_type_name+ pos_i;

                                // The type is created before the import, so the family has a type
                                // named after the drawing.
                                document.FamilyManager.NewType(f_type_name);                                

                                document.Import(dwg_path, dwg_opt, v,out FamilySymbolId);

                                Family family = document.OwnerFamily;
                                Parameter p = family.get_Parameter(BuiltInParameter.OMNICLASS_CODE);
                                if (settings.set_omni_class_code)
                                {
                                    p.Set( settings.omni_class_code );
                                }

                                // parameters to help matching for creating floorplan (if it is possible). 
                                Parameter p2 = family.get_Parameter(BuiltInParameter.FAMILY_ROOM_CALCULATION_POINT);
                                // Turns on the room calculation point and turns off
                                // work-plane-based placement for the family.
                                p2.Set(1);

                                Parameter p3 = family.get_Parameter(BuiltInParameter.FAMILY_WORK_PLANE_BASED);
                                p3.Set(0);


                                // create Guid parameter -- always instance
                                document.FamilyManager.AddParameter("Revit_ID", BuiltInParameterGroup.PG_IDENTITY_DATA, ParameterType.Integer, true);
                            
                                if (att_to_creat != null)
                                {
                                    foreach (string att in att_to_creat)
                                    {
                                        logger.log_msg(String.Format("process header {0}", att));
                                        // A header that matches an existing family parameter, such
                                        // as one named Revit_ID, is logged and skipped instead of
                                        // being added again.
                                        FamilyParameter f = document.FamilyManager.get_Parameter(att);
                                        if (f == null)
                                        {
                                            string csv_name_cat = string.Empty;
                                            BuiltInParameterGroup param_group = param_rules.get_param_category(att, out csv_name_cat);
                                            logger.log_msg(String.Format("category : {0} : {1}", csv_name_cat, param_group));

                                            string csv_name_type = string.Empty;
                                            // A header becomes a type parameter only when its
                                            // rule's type is Type; anything else, including no
                                            // rule, adds an instance parameter.
                                            bool isInstance = !param_rules.is_type_parameter(att,out csv_name_type);
                                            logger.log_msg(String.Format("is_instance : {0} : {1}", csv_name_type, isInstance));

                                            document.FamilyManager.AddParameter(  att, param_group,ParameterType.Text,  isInstance);
                                        }
                                        else
                                        {
                                            logger.log_msg(String.Format("{0} already exists",att));
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failed drawing is logged, rolled back and not saved.
                                logger.log_msg(String.Format("failed {0} : {1}", dwg_path, ex.Message));
                                t.RollBack();
                                all_drawings_ok = false;
                                // continue moves to the next view, skipping Commit and SaveAs; the
                                // document is still closed after the view loop.
                                continue;
                            }
                            // Revit errors raised at commit are handled by WarningDiscard.
                            t.Commit();
                        }

                        SaveAsOptions opt = new SaveAsOptions();
                        opt.OverwriteExistingFile = true;
                        opt.Compact = true;
                        // Runs after the using block, so the transaction has been committed before
                        // the family is written into rfas.
                        document.SaveAs(save_rfa_path);

                    }
                }

                // false discards unsaved changes; a drawing that succeeded has already been
                // written by SaveAs.
                document.Close(false);
            }

            
            return all_drawings_ok;
        }

        
    }

}
