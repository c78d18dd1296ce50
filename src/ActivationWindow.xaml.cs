/*
 * Gates app start on a license the server ties to a phone number and a device hash.
 * RunActivationFlowAsync first checks a phone number saved on disk and returns true at once if the
 * server reports it active. Otherwise it enables the form and awaits _tcs. Only the pay button,
 * the exit button or closing the window complete _tcs. The pay handler validates the digits, calls
 * LicenseClient's init and then its check, and saves the phone number only when the check says
 * active.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AdShield
{
    public partial class ActivationWindow : Window
    {
        private readonly LicenseClient _client = new();
        private readonly LocalLicenseStore _store = new();

        private CancellationTokenSource? _cts;
        /// <summary>
        /// Completed once; later TrySetResult calls are ignored, so whichever of pay, exit or close
        /// finishes first decides the result App receives.
        /// </summary>
        private TaskCompletionSource<bool> _tcs = new();

        public ActivationWindow()
        {
            InitializeComponent();
        }

        public async Task<bool> RunActivationFlowAsync()
        {
            // Null when the file is missing or unreadable, which skips straight to the manual
            // form.
            string? savedPhone = _store.TryReadPhone();
            if (!string.IsNullOrWhiteSpace(savedPhone))
            {
                txtPhone.Text = savedPhone;
                // Both inputs stay disabled during the silent check so the user cannot start a
                // second activation alongside it.
                txtPhone.IsEnabled = false;
                btnPay.IsEnabled = false;

                txtStatus.Text = "Lisans kontrol ediliyor...";
                // TryCheckAsync turns network and server errors into false, so being offline lands
                // in the manual form instead of failing.
                bool ok = await TryCheckAsync(savedPhone!);
                if (ok) return true;

                txtPhone.IsEnabled = true;
                btnPay.IsEnabled = true;
            }

            txtStatus.Text = "Lisans bulunamadı veya internet yok. Ücretsiz aktivasyon için telefon numaranızı girin.";
            // Suspends until a button handler or OnClosed completes _tcs.
            return await _tcs.Task;
        }
        /// <summary>
        /// Every failure path inside re-enables both inputs so the user can retry; the catch keeps
        /// exceptions from escaping an async void handler.
        /// </summary>
        private async void btnPay_Click(object sender, RoutedEventArgs e)
        {
            // Keeps only digits, e.g. "0555 000 00 00" becomes "05550000000".
            string phone = NormalizePhone(txtPhone.Text);

            if (!IsValidTrPhone(phone))
            {
                txtStatus.Text = "Telefon numarası geçersiz. Örn: 05550000000";
                return;
            }

            btnPay.IsEnabled = false;
            txtPhone.IsEnabled = false;

            try
            {
                txtStatus.Text = "Aktivasyon yapılıyor...";

                string deviceHash = DeviceFingerprint.GetDeviceHash();

                // 1) init activation
                var init = await _client.InitActivationAsync(phone, deviceHash);
                if (!init.Ok)
                {
                    txtStatus.Text = "Aktivasyon hatası: " + init.Error;
                    btnPay.IsEnabled = true;
                    txtPhone.IsEnabled = true;
                    return;
                }

                // 2) check license
                txtStatus.Text = "Lisans doğrulanıyor...";
                var chk = await _client.CheckLicenseAsync(phone, deviceHash);

                // Only Active decides success; Ok from the check is not consulted here.
                if (chk.Active)
                {
                    // Saved before completing so the next start can take the silent path.
                    _store.SavePhone(phone);
                    txtStatus.Text = "Aktivasyon başarılı. Uygulama açılıyor...";
                    _tcs.TrySetResult(true);
                    return;
                }

                txtStatus.Text = chk.Error ?? "Aktivasyon tamamlanamadı. Lütfen tekrar deneyin.";
                btnPay.IsEnabled = true;
                txtPhone.IsEnabled = true;
            }
            catch (Exception ex)
            {
                txtStatus.Text = "Hata: " + ex.Message;
                btnPay.IsEnabled = true;
                txtPhone.IsEnabled = true;
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            _cts?.Cancel();
            _tcs.TrySetResult(false);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _cts?.Cancel();
            // After a successful activation App calls Close, and this false is ignored because
            // _tcs already holds true.
            _tcs.TrySetResult(false);
        }

        /// <summary>
        /// Up to 120 attempts with one-second pauses, roughly two minutes plus request time;
        /// cancellation surfaces as OperationCanceledException from either the token check or
        /// Task.Delay.
        /// </summary>
        private async Task<bool> PollCheckAsync(string phone, CancellationToken ct)
        {
            // 2 dakika boyunca 1 sn arayla
            for (int i = 0; i < 120; i++)
            {
                ct.ThrowIfCancellationRequested();

                bool ok = await TryCheckAsync(phone);
                if (ok) return true;

                await Task.Delay(1000, ct);
            }
            return false;
        }

        /// <summary>
        /// Any exception reads as inactive, so an unreachable server and an inactive license look
        /// the same to callers.
        /// </summary>
        private async Task<bool> TryCheckAsync(string phone)
        {
            try
            {
                string deviceHash = DeviceFingerprint.GetDeviceHash();
                var r = await _client.CheckLicenseAsync(phone, deviceHash);
                return r.Active;
            }
            catch
            {
                return false;
            }
        }

        private static string NormalizePhone(string input)
        {
            return System.Text.RegularExpressions.Regex.Replace(input ?? "", @"\D+", "");
        }

        /// <summary>
        /// Accepts 11 digits starting with 0 or 10 starting with 5; "+90 555 000 00 00" normalizes
        /// to 12 digits and is rejected.
        /// </summary>
        private static bool IsValidTrPhone(string digits)
        {
            if (string.IsNullOrWhiteSpace(digits)) return false;
            if (digits.Length == 11 && digits.StartsWith("0")) return true;
            if (digits.Length == 10 && digits.StartsWith("5")) return true; // bazen başındaki 0 olmadan girer
            return false;
        }
    }
}
