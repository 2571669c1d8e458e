using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.Kernel.Data;
using solvidex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Geometry;

namespace CyneDor
{
    internal static partial class SharedMethods
    {
        // Conversion factor: convert drawing units -> millimeters (lengths measured in drawing units will be multiplied by this)
        internal static double UnitToMm = 1.0;


        /// <summary>
        /// Builds one engrave tree and one cut tree, both keyed by the same paths as frames.
        /// lengths, heights and tBreak must hold a branch at every path that frames has.
        /// </summary>
        internal static (DataTree<Curve> engraveTree, DataTree<Brep> cutTree) BuildWallEngraveAndCut(
    DataTree<Plane> frames,
    DataTree<double> lengths,
    DataTree<double> tBreak,
    DataTree<double> heights,
    double laser_tolerance)
        {
            var engraveTree = new DataTree<Curve>();
            var cutTree = new DataTree<Brep>();

            // If the input is missing then return empties so downstream doesn't blow up
            if (frames == null) return (engraveTree, cutTree);

            // Iterate all branches in the frames tree
            foreach (var path in frames.Paths)
            {
                // Skipping empty branches keeps the [0] lookups below from throwing. A path
                // present in frames but missing from lengths or heights will still throw.
                if (frames.Branch(path).Count == 0) continue;

                // assume single plane/length/height per branch 
                var plane = frames.Branch(path)[0];
                // Only the first value of each branch is used, so extra lengths or heights on a
                // path are ignored.
                var length = lengths.Branch(path)[0];
                var height = heights.Branch(path)[0];

                // Geometry for this path
                var origin = plane.Origin;
                // The wall rises along the plane's Y axis. With height 2400 and a unit YAxis, the
                // top line sits 2400 units above the outline.
                var up = plane.YAxis * height;
                var outLine = new Line(origin, origin + plane.XAxis * length);
                var topLine = new Line(origin + up, origin + plane.XAxis * length + up);

                // Breaks (multiple breaks per path): a vertical engrave line from the outline to the top line
                foreach (var tWall in tBreak.Branch(path))
                {
                    // Line.PointAt takes a normalized parameter, so tWall = 0.5 on a 1000-long
                    // wall lands at 500. Values outside 0..1 extend past the wall ends.
                    var pOut = outLine.PointAt(tWall);
                    var pTop = topLine.PointAt(tWall);
                    engraveTree.Add(new LineCurve(pOut, pTop), path);
                }

                // Simple cut box around outline
                var left = -plane.XAxis * laser_tolerance / 2.0;
                var right = plane.XAxis * laser_tolerance / 2.0;
                var p0 = origin + left;
                var p1 = origin + plane.XAxis * length + right;
                var p2 = p1 + up;
                var p3 = p0 + up;

                // Produces a flat four-corner surface rather than a solid. Null results, such as
                // for zero length or height, are dropped without an entry.
                var box = Brep.CreateFromCornerPoints(p0, p1, p2, p3, Tol());
                if (box != null) cutTree.Add(box, path);
            }

            return (engraveTree, cutTree);
        }

        // Groups nested closed curves into separate branches - useful for separating exterior from interior wires, this implementation only works for one level of nesting!
        internal static DataTree<Curve> GroupNestedCurves(DataTree<Curve> input)
        {
            // Output tree
            var outTree = new DataTree<Curve>();
            // Open curves are skipped later, so a tree holding only open curves also yields an
            // empty output.
            if (input == null || input.DataCount == 0) return outTree;

            // Collect duplicates of all closed input curves
            var rawInput = new List<Curve>();
            foreach (var path in input.Paths)
            {
                foreach (var c in input.Branch(path))
                {
                    // The curves are duplicated so that reversing them below leaves the caller's
                    // geometry untouched.
                    if (c != null && c.IsClosed)
                        rawInput.Add(c.DuplicateCurve());
                }
            }

            // Normalize orientation: make all CCW
            for (int i = 0; i < rawInput.Count; i++)
            {
                // Orientation and containment are both judged in the world XY plane. Curves lying
                // in other planes are projected onto it.
                if (rawInput[i].ClosedCurveOrientation(Plane.WorldXY) == CurveOrientation.Clockwise)
                    rawInput[i].Reverse();
            }

            int n = rawInput.Count;

            // Sample point for each curve at mid-length
            var interiorPts = new Point3d[n];
            // One mid-length point stands in for the whole curve. A curve that crosses another may
            // be placed by wherever that single point falls.
            for (int i = 0; i < n; i++)
                interiorPts[i] = rawInput[i].PointAtNormalizedLength(0.5);

            // containers[i] = indices of all curves that strictly contain curve i
            var containers = new List<int>[n];
            for (int i = 0; i < n; i++)
            {
                containers[i] = new List<int>();
                for (int j = 0; j < n; j++)
                {
                    // Only Inside counts, so a point lying on another boundary within tolerance
                    // does not make that curve a container. Identical duplicate outlines therefore
                    // do not nest in each other.
                    if (i != j && rawInput[j].Contains(interiorPts[i], Plane.WorldXY, Tol()) == PointContainment.Inside)
                        containers[i].Add(j);
                }
            }

            // Each curve goes to the branch of its root boundary (a container that is not itself contained)
            var groupOfRoot = new Dictionary<int, int>();
            int nextGroup = 0;
            for (int i = 0; i < n; i++)
            {
                int root;
                if (containers[i].Count == 0)
                {
                    root = i;
                }
                else
                {
                    // This falls back to the first container when none of the containers is
                    // unnested, which can only happen with deeper nesting.
                    root = containers[i][0];
                    foreach (int j in containers[i])
                    {
                        if (containers[j].Count == 0)
                        {
                            root = j;
                            break;
                        }
                    }
                }

                // Group numbers are handed out in the order roots are first met. A nested curve
                // that comes before its root in the input creates that root's group early.
                if (!groupOfRoot.TryGetValue(root, out int group))
                {
                    group = nextGroup++;
                    groupOfRoot[root] = group;
                }
                outTree.Add(rawInput[i], new GH_Path(group));
            }

            return outTree;
        }

        internal class SheetItem
        {
            public Brep Brep;
            public double W;
            public double H;
            public bool Rotated;
            public GH_Path Path;
            public int Index;
            public Plane Frame = Plane.Unset;
        }

        internal class PlacedItem
        {
            public SheetItem Item;
            public double X;
            public double Y;
            public int SheetIndex;
        }

        public static class LaserFishAccount
        {
            // Where the backend lives. Set LASERFISH_API to point at another backend.
            private static readonly string API = ResolveApi();

            private static string ResolveApi()
            {
                var env = Environment.GetEnvironmentVariable("LASERFISH_API");
                // The trailing slash is trimmed because every request path below begins with "/".
                if (!string.IsNullOrWhiteSpace(env)) return env.TrimEnd('/');
                return "https://account.example";
            }

            [SupportedOSPlatformGuard("windows")]
            private static bool IsWindows =>
                RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

            // A per-user location, so each macOS account signs in independently.
            private static string StateDir => IsWindows
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LaserFish")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                               "Library", "Application Support", "LaserFish");

            private static string StatePath => Path.Combine(StateDir, "account.json");

            // Public key matching the server's ENT_PRIVATE_KEY_PEM.
            private const string ENT_PUBKEY_XML = "<RSAKeyValue><Modulus>1ogDU0w72v7P+U0M9edJPcZkCyolfxMFl05bn7s5xwU6fCx5GtKcUpnKJ9gwJ9ioi+Rj1EV3P50JPVd9fQHFze0STy+MMlcw3uhR3BnQ3i1Y6yaT6N17RtDHnkMOZHrTiyOloCeOLD3KwgHqDnQIEJh4Ph9V+A2GGSmtzTC1LXQGyrwUxvyuPT+dilvv92LI3XGXXAuDEl/ISc7d0TWEXugNdWL0SebETgvwEiKoRaV2D8/9eMvBgWyzNypNF9XMY1mQiFbbgnJaOyMBCkw2r+AcXW0L4K3QmytqL5ot6Ae/MshNvuChHUTWAPgtxr2Qewpe1RXA++qVJIde+OMk5w==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

            static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

            class State
            {
                public string deviceId;
                public string token;
                public string plan;
                public string ent;             // signed entitlement
                public DateTime until;         // until this UTC time, entitlement is known
                public DateTime lastAllowed;   // last time this device was confirmed good
            }

            private static State _cache;

            private static State Load()
            {
                if (_cache != null) return _cache;
                try
                {
                    if (File.Exists(StatePath))
                    {
                        var blob = File.ReadAllBytes(StatePath);
                        string json;
                        // Only Windows encrypts the state with DPAPI. Other platforms store plain
                        // JSON and rely on file permissions instead.
                        if (!IsWindows)
                        {
                            json = Encoding.UTF8.GetString(blob);
                        }
                        else
                        {
                            // Try the protected format first. If this account can't
                            // decrypt it, read the file as plain JSON.
                            try
                            {
                                var raw = ProtectedData.Unprotect(blob, null, DataProtectionScope.CurrentUser);
                                json = Encoding.UTF8.GetString(raw);
                            }
                            catch
                            {
                                // The plain-JSON fallback also handles files written by the
                                // non-Windows format.
                                json = Encoding.UTF8.GetString(blob);
                            }
                        }
                        // The loaded state is cached for the life of the process. Later edits to
                        // the file on disk are not seen.
                        if (!string.IsNullOrEmpty(json)) _cache = JsonConvert.DeserializeObject<State>(json);
                    }
                }
                catch { } // unreadable state means we sign in again
                // Always returns a non-null State, so callers never need to null-check it.
                return _cache ?? (_cache = new State());
            }

            // Don't risk failing on disk issues. The next check closes this.
            private static void Save()
            {
                try
                {
                    var raw = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_cache));
                    if (IsWindows)
                    {
                        Directory.CreateDirectory(StateDir);
                        File.WriteAllBytes(StatePath,
                            ProtectedData.Protect(raw, null, DataProtectionScope.CurrentUser));
                    }
                    else
                    {
                        SaveOwnerOnly(raw);
                    }
                }
                catch { }
            }

            // Keeps the sign-in token readable only by the account that made this.
            [UnsupportedOSPlatform("windows")]
            private static void SaveOwnerOnly(byte[] bytes)
            {
                // The directory is created owner-only (rwx) so that other accounts cannot list or
                // replace the state file.
                Directory.CreateDirectory(StateDir, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                // Tighten the file first, then the write below keeps those permissions.
                if (File.Exists(StatePath))
                    File.SetUnixFileMode(StatePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                // FileMode.Create truncates an existing file. UnixCreateMode applies only when the
                // file is newly created, which is why the chmod above comes first.
                using (var fs = new FileStream(StatePath, new FileStreamOptions
                {
                    Mode = FileMode.Create,
                    Access = FileAccess.Write,
                    UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite
                }))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }
            }

            // Returns the decoded entitlement, or null if it can't verify.
            private static Ent? VerifyEnt(string token)
            {
                // A token has the form base64url(payload).base64url(signature). Anything that does
                // not split into exactly two parts is rejected.
                if (string.IsNullOrEmpty(token)) return null;
                try
                {
                    var p = token.Split('.');
                    if (p.Length != 2) return null;

                    byte[] payload = FromB64Url(p[0]), sig = FromB64Url(p[1]);
                    using (var rsa = RSA.Create())
                    {
                        rsa.FromXmlString(ENT_PUBKEY_XML);
                        if (!rsa.VerifyData(payload, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                            return null;
                    }

                    var claims = JObject.Parse(Encoding.UTF8.GetString(payload));
                    if ((string)claims["product"] != "laserfish") return null;
                    // A missing exp counts as 0, so the token reads as already expired.
                    long exp = claims["exp"] != null ? (long)claims["exp"] : 0;
                    // A token is treated as expired at the exp second itself, not only after it.
                    if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= exp) return null;
                    return new Ent
                    {
                        allowed = claims["allowed"] != null && (bool)claims["allowed"],
                        plan = (string)claims["plan"]
                    };
                }
                catch { return null; }
            }

            private static byte[] FromB64Url(string s)
            {
                s = s.Replace('-', '+').Replace('_', '/');
                // Padding is restored from the length. A remainder of 1 cannot be valid base64, so
                // FromBase64String throws and VerifyEnt returns null.
                switch (s.Length % 4) { case 2: s += "=="; break; case 3: s += "="; break; }
                return Convert.FromBase64String(s);
            }

            private static string NewDeviceId()
            {
                var bytes = new byte[16];
                using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
                // The id is 16 random bytes written as 32 lowercase hex characters.
                return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            }

            public static bool IsSignedIn() => !string.IsNullOrEmpty(Load().token);

            public static void SignOut()
            {
                var st = Load();
                st.token = null; st.plan = null; st.ent = null;
                // Setting until to MinValue makes the next CheckEntitlement skip the cached fast
                // path.
                st.until = DateTime.MinValue; st.lastAllowed = default;
                Save();
            }

            // Offline check against the cached entitlement.
            public static bool IsEntitledCached()
            {
                var st = Load();
                var e = VerifyEnt(st.ent);
                return e.HasValue && e.Value.allowed;
            }

            // Runs in the background. If someone else has signed in since, surface it
            // through the callback instead of popping a modal over Rhino.
            public static void WarmUp(Action<string> notify = null)
            {
                Task.Run(() =>
                {
                    try
                    {
                        // IsEntitled can call SignOut on a 401. Comparing the sign-in state before
                        // and after the call detects that case.
                        bool wasIn = IsSignedIn();
                        IsEntitled();
                        if (wasIn && !IsSignedIn())
                            notify?.Invoke("LaserFish: Signed out — your subscription ended or this device was replaced by another. Run LaserFishLogin to reconnect.");
                    }
                    catch { }
                });
            }

            public static bool IsEntitled() =>
                CheckEntitlement() == EntResult.Allowed;

            // Plan from the last check; null when never checked.
            public static string LastPlan() => Load().plan;

            // The caller decides whether to prompt, show the paywall, or let local checks pass.
            public static EntResult CheckEntitlement()
            {
                var st = Load();

                // Known and not expired — no network call needed
                if (DateTime.UtcNow < st.until)
                {
                    var e = VerifyEnt(st.ent);
                    if (e.HasValue) return e.Value.allowed ? EntResult.Allowed : EntResult.Denied;
                }

                // With no token there is nothing to ask the server, so only the cached signed
                // entitlement decides.
                if (string.IsNullOrEmpty(st.token))
                {
                    var e = VerifyEnt(st.ent);
                    return (e.HasValue && e.Value.allowed) ? EntResult.Allowed : EntResult.Denied;
                }

                var res = Send(HttpMethod.Get, "/api/entitlement?product=laserfish", null, st.token);

                // No reply is not a verdict. Don't cut off someone who paid because the
                // network hiccupped. Judge by what we last knew.
                if (res == null)
                {
                    var e = VerifyEnt(st.ent);
                    // An unreachable server still yields Allowed while the cached signed
                    // entitlement is valid and unexpired.
                    return (e.HasValue && e.Value.allowed) ? EntResult.Allowed : EntResult.Unreachable;
                }

                // The server is up but the sign-in no longer works. Only then sign out.
                if (res.Value.Item1 == 401)
                {
                    SignOut();
                    return EntResult.Denied;
                }

                // A server error is not a verdict either.
                if (res.Value.Item1 >= 500) return EntResult.Unreachable;

                // Any other non-200 status, such as 403 or 404, is a denial that leaves the cached
                // state unchanged.
                if (res.Value.Item1 != 200) return EntResult.Denied;

                var body = res.Value.Item2;
                // A non-200 reply was ruled out above, but if the body failed to parse it is null
                // and this line throws.
                st.plan = (string)body["plan"];
                // Save only what verifies so a bad reply can't overwrite a good one.
                st.until = DateTime.TryParse((string)body["until"], null,
                    System.Globalization.DateTimeStyles.AdjustToUniversal, out var u)
                    ? u : DateTime.UtcNow.AddMinutes(1);
                string ent = (string)body["ent"];
                var verified = VerifyEnt(ent);
                // An entitlement that fails verification clears the cached one instead of keeping
                // the old value.
                st.ent = verified.HasValue ? ent : null;
                // The verdict comes from the signed entitlement, not the plain reply fields.
                bool allowed = verified.HasValue && verified.Value.allowed;
                Save();
                return allowed ? EntResult.Allowed : EntResult.Denied;
            }

            public enum EntResult { Allowed, Denied, Unreachable }

            // For the message shown when the server can't be reached.
            public static string ApiHost()
            {
                try { return new Uri(API).Authority; }
                catch { return API; }
            }

            public static bool SignIn()
            {
                var st = Load();
                if (string.IsNullOrEmpty(st.deviceId))
                {
                    st.deviceId = NewDeviceId();
                    // The device id is saved before contacting the server, so retries reuse the
                    // same id.
                    Save();
                }

                var start = Send(HttpMethod.Post, "/api/device/start", new { deviceId = st.deviceId }, null);
                if (start == null)
                {
                    Ui.Warn("Could not reach the server. Please check your internet connection.\n\n" + API, "LaserFish");
                    return false;
                }
                if (start.Value.Item1 != 200)
                {
                    Ui.Warn("The server rejected the sign-in request (HTTP " + start.Value.Item1 + ").\n\n"
                        + API + "/api/device/start\n\nIf this keeps happening, please update LaserFish to the latest version.", "LaserFish");
                    return false;
                }
                var code = (string)start.Value.Item2["userCode"];
                var linkUrl = (string)start.Value.Item2["linkUrl"];

                bool copied = Ui.CopyText(code);
                Ui.OpenUrl(linkUrl);

                // Each OK press sends one claim attempt. The loop continues only while the server
                // answers not_linked, and Cancel ends it with false.
                while (Ui.OkCancel(
                    "Sign in to TallaLio in your browser, then enter the code below.\n\n"
                    + "          " + code + "\n\n"
                    + (copied ? "The code is on your clipboard — just press " + Ui.PasteKeys + "." : ""),
                    "LaserFish Sign-in"))
                {
                    var claim = Send(HttpMethod.Post, "/api/device/claim",
                        new { deviceId = st.deviceId, hostname = Environment.MachineName }, null);
                    if (claim == null) { Ui.Warn("Could not reach the server.", "LaserFish"); return false; }

                    if (claim.Value.Item1 == 200)
                    {
                        st.token = (string)claim.Value.Item2["token"];
                        st.plan = (string)claim.Value.Item2["plan"];
                        string ent = (string)claim.Value.Item2["ent"];
                        st.ent = VerifyEnt(ent).HasValue ? ent : null;
                        // A one-minute until makes the first entitlement check shortly after
                        // sign-in go online.
                        st.until = DateTime.UtcNow.AddMinutes(1);
                        Save();

                        bool replaced = claim.Value.Item2["replaced"] != null && (bool)claim.Value.Item2["replaced"];
                        Ui.Info("Signed in." + (replaced
                            ? "\n\nYou've reached the device limit, so your least recently used device was disconnected."
                            : ""), "LaserFish");
                        return true;
                    }

                    // The body can be null when the reply was not JSON. That case falls into the
                    // generic failure message.
                    var error = claim.Value.Item2 != null ? (string)claim.Value.Item2["error"] : null;
                    if (error != "not_linked")
                    {
                        Ui.Warn(error == "expired"
                            ? "This code has expired. Please start sign-in again."
                            : "Could not connect this device. Please try again.", "LaserFish");
                        return false;
                    }
                }
                return false;
            }

            // Posts a JSON body (when given) with an optional bearer token, and returns
            // the HTTP status with the parsed response body, or null on failure.
            private static (int, JObject)? Send(HttpMethod method, string path, object body, string bearer)
            {
                try
                {
                    // Running the call on the thread pool before blocking avoids deadlocking on a
                    // UI synchronization context.
                    return Task.Run(async () =>
                    {
                        var req = new HttpRequestMessage(method, API + path);
                        if (body != null)
                            req.Content = new StringContent(
                                JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                        if (!string.IsNullOrEmpty(bearer))
                            req.Headers.Authorization =
                                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearer);

                        var res = await _http.SendAsync(req);
                        string text = await res.Content.ReadAsStringAsync();
                        JObject parsed = null;
                        // Non-JSON bodies give a null object while keeping the status code.
                        try { parsed = JObject.Parse(text); } catch { }
                        return ((int)res.StatusCode, parsed);
                    }).GetAwaiter().GetResult();
                }
                catch { return null; }
            }

            private struct Ent { public bool allowed; public string plan; }
        }
    }
}
