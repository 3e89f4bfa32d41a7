/*
 * Collects test outcomes into a suite report and renders it as text, passing every name, class and
 * failure field through SecurityElement.Escape so XML-special characters are escaped. A
 * TestSuiteReport takes a name and a UTC timestamp at construction. AddResult appends a
 * TestCaseResult and updates running test and failure counts. ToString writes a header from those
 * values, then each result's own text in insertion order, then a closing fragment, with all fixed
 * text looked up from StringResources by number.
 */
namespace SheetExport {
    internal class TestSuiteReport {
        private string _name;
        private int _testCount;
        private int _failureCount;
        private System.DateTime _timestamp;
        private System.Collections.Generic.List<TestCaseResult> _results;

        public TestSuiteReport(string name) {
            Name = name;
            // The timestamp is taken once here, so the rendered time is when the report was
            // created, not when ToString runs.
            _timestamp = System.DateTime.UtcNow;
            _results = new System.Collections.Generic.List<TestCaseResult>();
        }

        public string Name {
            get { return _name; }
            private set { _name = value; }
        }

        /// <summary>
        /// The counts are only kept in step with the list here, and a result counts as a failure
        /// only if failureType is non-null when it is added. Example: adding three results, one
        /// with failureType set, gives 3 tests and 1 failure, and setting failureType afterwards
        /// leaves _failureCount at 1.
        /// </summary>
        public void AddResult(TestCaseResult result) {
            _results.Add(result);
            _testCount++;
            if(result.failureType != null)
                _failureCount++;
        }

        public override string ToString() {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append(StringResources.GetResourceString(68881) + System.Security.SecurityElement.Escape(Name) + StringResources.GetResourceString(68916) + _testCount + StringResources.GetResourceString(68935) + _failureCount + StringResources.GetResourceString(68960) + _timestamp.ToString(StringResources.GetResourceString(68987)) + StringResources.GetResourceString(69046));

            using(System.Collections.Generic.List<TestCaseResult>.Enumerator enumerator = _results.GetEnumerator()) {
                while(enumerator.MoveNext()) {
                    TestCaseResult result = enumerator.Current;
                    builder.Append(result.ToString());
                }
            }

            builder.Append(StringResources.GetResourceString(69051));

            return builder.ToString();
        }
    }

    internal class TestCaseResult {
        private string _name;
        private string _classname;
        private string _failureType;
        private string _failureMessage;

        public TestCaseResult(string name, string classname, string failureType, string failureMessage) {
            Name = name;
            this.classname = classname;
            this.failureType = failureType;
            this.failureMessage = failureMessage;
        }

        /// <summary>
        /// Reads the first TestCategoryAttribute declared directly on the method (inherit is false)
        /// and uses its category as the class name. A method without that attribute gets an empty
        /// array and throws IndexOutOfRangeException. The failure fields start null.
        /// </summary>
        public TestCaseResult(System.Reflection.MethodBase method) : this(method.Name, ((TestCategoryAttribute)method.GetCustomAttributes(typeof(TestCategoryAttribute), false)[0]).category, null, null) {
        }

        public string Name {
            get { return _name; }
            private set { _name = value; }
        }

        public string classname {
            get { return _classname; }
            private set { _classname = value; }
        }

        /// <summary>
        /// The public setters let a failure be recorded after construction, but it must be set
        /// before AddResult for the suite to count it.
        /// </summary>
        public string failureType {
            get { return _failureType; }
            set { _failureType = value; }
        }

        public string failureMessage {
            get { return _failureMessage; }
            set { _failureMessage = value; }
        }

        public override string ToString() {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append(StringResources.GetResourceString(69076) + System.Security.SecurityElement.Escape(Name) + StringResources.GetResourceString(69109) + System.Security.SecurityElement.Escape(classname) + StringResources.GetResourceString(69046));

            // The failure part, holding both the type and the message, is written only when
            // failureType is non-null. Otherwise the output goes straight from the opening part to
            // the closing fragment.
            if(failureType != null) {
                builder.Append(StringResources.GetResourceString(69150) + System.Security.SecurityElement.Escape(failureType) + StringResources.GetResourceString(69046) + System.Security.SecurityElement.Escape(failureMessage) + StringResources.GetResourceString(69181));
            }

            builder.Append(StringResources.GetResourceString(69202));

            return builder.ToString();
        }
    }
}
