/*
 * Xunit tests that drive main.try_process_directory and main.Execute against the Revit stubs, and
 * test settings_compiler, Param_Rule_Result and WarningDiscard on their own. Tests that need files
 * build them in a new random folder under the temp path, so they share no files, and nothing
 * deletes those folders afterwards. Results of a run are read back from the plain text the stub's
 * SaveAs writes: types, then family parameters, then built-in values that were set, then imports.
 */
namespace ixdetro.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Xunit;

    public class main_tests
    {
        /// <summary>
        /// GetRandomFileName gives a name unlikely to exist already, so each call yields a new
        /// empty folder; it is internal so the other test classes can use it too.
        /// </summary>
        internal static string temp_dir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A project folder with blocks/<name>.dwg for each name, a family template whose views
        // are "Ref. Level" and "View 1", and an attributes CSV.
        private static string make_project(out string template, out string attributes, params string[] dwgs)
        {
            string dir = temp_dir();
            template = Path.Combine(dir, "template.rft");
            File.WriteAllLines(template, new[] { "Ref. Level", "View 1" });
            attributes = Path.Combine(dir, "attributes.csv");
            // The header repeats Name and has a blank and an empty column; the expected chair.rfa
            // lists only Revit_ID, Name once and Cost, so duplicate and blank headers give no
            // parameter of their own.
            File.WriteAllText(attributes, "Name,Cost,Name, ,Revit_ID\nx,1,y,,2\n");
            Directory.CreateDirectory(Path.Combine(dir, "blocks"));
            foreach (string dwg in dwgs)
                File.WriteAllText(Path.Combine(dir, "blocks", dwg + ".dwg"), "");
            return dir;
        }

        [Fact]
        public void each_drawing_becomes_an_rfa_with_its_type_and_parameters()
        {
            string dir = make_project(out string template, out string attributes, "chair", "desk");
            Directory.CreateDirectory(Path.Combine(dir, "rfas"));
            // A stale .rfa placed beforehand must be gone afterwards, since only chair.rfa and
            // desk.rfa are expected in rfas.
            File.WriteAllText(Path.Combine(dir, "rfas", "old.rfa"), "");
            string rules = Path.Combine(dir, "rules.csv");
            File.WriteAllText(rules, "parameter_name,parameter_type,parameter_category\ncost,Type,Identity Data\n");
            Param_Rule_Result param_rules = new Param_Rule_Result();
            Assert.True(param_rules.try_parse_param_rules(rules));
            Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();

            Assert.True(new main().try_process_directory(app, template, dir, true, attributes, new settings_compilation_result(), param_rules, out _));

            Assert.Equal(new[] { "chair.rfa", "desk.rfa" }, Directory.GetFiles(Path.Combine(dir, "rfas")).Select(Path.GetFileName).OrderBy(x => x));
            // Revit_ID comes first and as an Integer although it is the last CSV column; Name has
            // no rule, so it is expected as PG_DATA and instance, while the rule for lower-case
            // cost gives Cost PG_IDENTITY_DATA and type. OMNICLASS_CODE is absent because empty
            // settings never set it, and the drawing lands in View 1, the template's second view,
            // not Ref. Level.
            Assert.Equal(new[] {
                "type: chair",
                "parameter: Revit_ID, PG_IDENTITY_DATA, Integer, instance",
                "parameter: Name, PG_DATA, Text, instance",
                "parameter: Cost, PG_IDENTITY_DATA, Text, type",
                "FAMILY_ROOM_CALCULATION_POINT: 1",
                "FAMILY_WORK_PLANE_BASED: 0",
                "import: " + Path.Combine(dir, "blocks", "chair.dwg") + " in View 1" },
                File.ReadAllLines(Path.Combine(dir, "rfas", "chair.rfa")));
            // Every family document opened during the run must have been closed, leaving the stub
            // Application's Documents empty.
            Assert.Equal(0, app.Documents.Size);
        }

        [Fact]
        public void a_drawing_that_fails_is_not_saved_and_fails_its_folder()
        {
            string dir = make_project(out string template, out string attributes, "chair");
            // Size [mm] holds '[' and ']', which the stub's AddParameter rejects by throwing; the
            // test expects that to end as false for the folder and no saved chair.rfa.
            File.WriteAllText(attributes, "Name,Size [mm]\nx,1\n");

            Assert.False(new main().try_process_directory(new Autodesk.Revit.ApplicationServices.Application(), template, dir, true, attributes, new settings_compilation_result(), new Param_Rule_Result(), out _));
            // GetFiles must not throw here, so the rfas folder is expected to exist even when its
            // only drawing fails.
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "rfas")));
        }

        [Fact]
        public void compiled_settings_name_the_type_and_set_the_omni_class_code()
        {
            string dir = make_project(out string template, out string attributes, "chair");
            settings_compiler compiler = new settings_compiler();
            // One line holds two commands, so no newline is needed between them; the affixes wrap
            // the drawing name, making chair into P_chair_X.
            Assert.True(compiler.compile_string("prefix family_type_name with P_ postfix family_type_name with _X set omni_class_code 23.40.20", out string err), err);

            Assert.True(new main().try_process_directory(new Autodesk.Revit.ApplicationServices.Application(), template, dir, false, attributes, compiler.get_compiler_result(), new Param_Rule_Result(), out _));

            string[] rfa = File.ReadAllLines(Path.Combine(dir, "rfas", "chair.rfa"));
            Assert.Equal("type: P_chair_X", rfa[0]);
            // The code is present only because set omni_class_code gave it a value; the stub's
            // SaveAs leaves out built-in parameters that were never set.
            Assert.Contains("OMNICLASS_CODE: 23.40.20", rfa);
        }

        [Fact]
        public void a_folder_without_blocks_fails()
        {
            // The folder is new and empty, so it has no blocks subfolder, and the relative
            // template and attributes names point at no file either.
            Assert.False(new main().try_process_directory(new Autodesk.Revit.ApplicationServices.Application(), "template.rft", temp_dir(), true, "attributes.csv", new settings_compilation_result(), new Param_Rule_Result(), out _));
        }

        [Fact]
        public void execute_fails_when_the_template_is_missing()
        {
            string message = "";
            // The stub's ExternalCommandData brings a new Application and no template file exists,
            // and Execute is expected to report Failed rather than throw.
            Assert.Equal(Result.Failed, new main().Execute(new ExternalCommandData(), ref message, new ElementSet()));
        }
    }

    public class settings_compiler_tests
    {
        /// <summary>
        /// Four commands, one a line; because set gives the base name, prefix and postfix turn any
        /// drawing name into P_base_X.
        /// </summary>
        private const string settings = "set family_type_name base\nprefix family_type_name with P_\npostfix family_type_name with _X\nset omni_class_code 23.40.20\n";

        [Fact]
        public void a_file_and_a_string_compile_all_four_commands()
        {
            string file = Path.Combine(main_tests.temp_dir(), "settings.txt");
            File.WriteAllText(file, settings);
            settings_compiler compiler = new settings_compiler();

            Assert.True(compiler.compile_file(file, out string err), err);
            // ToString must give back exactly the compiled text, trailing newline included, so the
            // result keeps command order and spacing.
            Assert.Equal(settings, compiler.get_compiler_result().ToString());
            Assert.Equal("P_base_X", compiler.get_compiler_result().get_family_type_name("chair"));

            // Compiling again on the same compiler must give the same text, not the commands
            // twice, so a new compile replaces the earlier result.
            Assert.True(compiler.compile_string(settings, out err), err);
            Assert.Equal(settings, compiler.get_compiler_result().ToString());
        }

        /// <summary>
        /// Each case expects the error text verbatim: an unknown first word, a '$' in a value, a
        /// target other than family_type_name, and postfix and set lines one token short.
        /// </summary>
        [Theory]
        [InlineData("build family_type_name base", "invalid command : build")]
        [InlineData("set family_type_name a$b", "syntax error : invalid char in a$b")]
        [InlineData("prefix family_name with P_", "syntax error : prefix family_name with P_")]
        [InlineData("postfix family_type_name with", "postfix command does not have enough tokens")]
        [InlineData("set omni_class_code", "set command does not have enough tokens")]
        public void a_wrong_string_gives_its_error(string input, string expected)
        {
            Assert.False(new settings_compiler().compile_string(input, out string err));
            Assert.Equal(expected, err);
        }

        [Fact]
        public void a_missing_file_gives_an_error()
        {
            Assert.False(new settings_compiler().compile_file(Path.Combine(main_tests.temp_dir(), "none.txt"), out string err));
            Assert.Equal("file does not exist.", err);
        }
    }

    public class param_rule_tests
    {
        [Fact]
        public void rules_match_names_ignoring_case_and_fall_back_to_data_and_instance()
        {
            string rules = Path.Combine(main_tests.temp_dir(), "rules.csv");
            // Cost's type and category are written in cases other than the lookups use, and Size's
            // category, Dimensions, is expected to fall back to PG_DATA.
            File.WriteAllText(rules, "parameter_name,parameter_type,parameter_category\nCost,TYPE,identity data\nSize,Type,Dimensions\n");
            Param_Rule_Result result = new Param_Rule_Result();
            Assert.True(result.try_parse_param_rules(rules));

            // The group is returned and the category comes back as written in the file, not as the
            // lookup name was cased.
            Assert.Equal(BuiltInParameterGroup.PG_IDENTITY_DATA, result.get_param_category("cost", out string category));
            Assert.Equal("identity data", category);
            Assert.True(result.is_type_parameter("COST", out _));
            Assert.Equal(BuiltInParameterGroup.PG_DATA, result.get_param_category("Size", out _));
            Assert.Equal(BuiltInParameterGroup.PG_DATA, result.get_param_category("Width", out _));
            // A name with no rule is not a type parameter, and its type text comes back empty
            // rather than null.
            Assert.False(result.is_type_parameter("Width", out string type));
            Assert.Equal("", type);

            // A failed parse of a missing file must clear the rules read before, so Cost loses its
            // Type and Identity Data settings.
            Assert.False(result.try_parse_param_rules(rules + ".missing"));
            Assert.False(result.is_type_parameter("Cost", out _));
            Assert.Equal(BuiltInParameterGroup.PG_DATA, result.get_param_category("Cost", out _));
        }
    }

    public class warning_discard_tests
    {
        /// <summary>
        /// Plays Revit's part; the stub FailuresAccessor deletes from the list it is given, so the
        /// test can inspect that list afterwards.
        /// </summary>
        private static FailureProcessingResult preprocess(List<FailureMessageAccessor> failures)
        {
            IFailuresPreprocessor preprocessor = new WarningDiscard();
            return preprocessor.PreprocessFailures(new FailuresAccessor(failures));
        }

        [Fact]
        public void warnings_are_deleted_and_the_transaction_continues()
        {
            List<FailureMessageAccessor> failures = new List<FailureMessageAccessor> { new FailureMessageAccessor(FailureSeverity.Warning), new FailureMessageAccessor(FailureSeverity.Warning) };
            // With only warnings, all of them are deleted and the transaction goes on.
            Assert.Equal(FailureProcessingResult.Continue, preprocess(failures));
            Assert.Empty(failures);
        }

        [Fact]
        public void an_error_deletes_all_warnings_and_rolls_back()
        {
            FailureMessageAccessor error = new FailureMessageAccessor(FailureSeverity.Error);
            List<FailureMessageAccessor> failures = new List<FailureMessageAccessor> { new FailureMessageAccessor(FailureSeverity.Warning), error, new FailureMessageAccessor(FailureSeverity.Warning) };
            // An error among warnings leads to rollback; the warnings on both sides of it are
            // deleted and the error is kept as the only failure.
            Assert.Equal(FailureProcessingResult.ProceedWithRollBack, preprocess(failures));
            Assert.Equal(new[] { error }, failures);
        }
    }
}
