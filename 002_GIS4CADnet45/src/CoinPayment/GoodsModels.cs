/*
 * Backs a WPF payment dialog in which the user picks a 1-, 3- or 12-month plan, pays by scanning a
 * QR code and then confirms the payment. Loading fetches the price list, builds the three plan
 * labels, starts a five-minute countdown and selects the 12-month plan. Each plan click asks the
 * server for a QR code through QROfCurrentConvertCoinPrice and caches the result per plan.
 * Confirming polls the server for the order tied to the cached QR code. DialogResult ends the
 * dialog with true after a payment attempt or an error, and with false when the countdown runs
 * out.
 */
using GISSaaS.Client.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Input;
using SimpleMvvmToolkit;
using System.IO;
using Newtonsoft.Json;
using Dialogs;
using Host;
using ViewModelCommands;

namespace CoinPayment
{
    /// <summary>
    /// Every bindable property raises NotifyPropertyChanged after storing its value, so the view
    /// updates on each assignment, even when the value is unchanged.
    /// </summary>
    class CoinPaymentViewModel : ViewModelBase<CoinPaymentViewModel>
    {
        private ImageSource _image_weChat;

        public ImageSource ImageWeChat
        {
            get { return _image_weChat; }
            set
            {
                _image_weChat = value;
                this.NotifyPropertyChanged(model => model.ImageWeChat);
            }
        }

        /// <summary>
        /// Coin1, Coin2 and Coin3 hold the display labels for the 1-, 3- and 12-month plans, built
        /// once in LoadedCommand.
        /// </summary>
        private string _coin1;

        public string Coin1
        {
            get { return _coin1; }
            set
            {
                _coin1 = value;
                this.NotifyPropertyChanged(model => model.Coin1);
            }
        }

        private string _coin2;

        public string Coin2
        {
            get { return _coin2; }
            set
            {
                _coin2 = value;
                this.NotifyPropertyChanged(model => model.Coin2);
            }
        }

        private string _coin3;

        public string Coin3
        {
            get { return _coin3; }
            set
            {
                _coin3 = value;
                this.NotifyPropertyChanged(model => model.Coin3);
            }
        }

        private BitmapImage _QRCodeImage;

        public BitmapImage QRCodeImage
        {
            get { return _QRCodeImage; }
            set
            {
                _QRCodeImage = value;
                this.NotifyPropertyChanged(model => model.QRCodeImage);
            }
        }

        private string _payPrice;

        public string PayPrice
        {
            get { return _payPrice; }
            set
            {
                _payPrice = value;
                this.NotifyPropertyChanged(model => model.PayPrice);
            }
        }

        private Visibility _isPayPriceVisibility;

        public Visibility IsPayPriceVisibility
        {
            get { return _isPayPriceVisibility; }
            set
            {
                _isPayPriceVisibility = value;
                this.NotifyPropertyChanged(model => model.IsPayPriceVisibility);
            }
        }

        private string _discount;

        public string Discount
        {
            get { return _discount; }
            set
            {
                _discount = value;
                this.NotifyPropertyChanged(model => model.Discount);
            }
        }

        private Visibility _isDiscountVisibility;

        public Visibility IsDiscountVisibility
        {
            get { return _isDiscountVisibility; }
            set
            {
                _isDiscountVisibility = value;
                this.NotifyPropertyChanged(model => model.IsDiscountVisibility);
            }
        }

        /// <summary>
        /// Holds the formatted payment deadline, rewritten every second by the background countdown
        /// in SynchronzieState.
        /// </summary>
        private string _expire_in;

        public string expire_in
        {
            get { return _expire_in; }
            set
            {
                _expire_in = value;
                this.NotifyPropertyChanged(model => model.expire_in);
            }
        }

        private bool _isCoin1Checked;

        public bool IsCoin1Checked
        {
            get { return _isCoin1Checked; }
            set
            {
                _isCoin1Checked = value;
                this.NotifyPropertyChanged(model => model.IsCoin1Checked);
            }
        }

        private bool _isCoin2Checked;

        public bool IsCoin2Checked
        {
            get { return _isCoin2Checked; }
            set
            {
                _isCoin2Checked = value;
                this.NotifyPropertyChanged(model => model.IsCoin2Checked);
            }
        }

        private bool _isCoin3Checked;

        public bool IsCoin3Checked
        {
            get { return _isCoin3Checked; }
            set
            {
                _isCoin3Checked = value;
                this.NotifyPropertyChanged(model => model.IsCoin3Checked);
            }
        }

        /// <summary>
        /// Setting this to true ends the dialog after a payment attempt or a fatal error; false is
        /// set only by the countdown timing out.
        /// </summary>
        private bool? _dialogResult;

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                this.NotifyPropertyChanged(model => model.DialogResult);
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                this.NotifyPropertyChanged(model => model.IsBusy);
            }
        }

        private string _busyContent;

        public string BusyContent
        {
            get { return _busyContent; }
            set
            {
                _busyContent = value;
                this.NotifyPropertyChanged(model => model.BusyContent);
            }
        }

        /// <summary>
        /// Holds the plan chosen by the last click command; PayConfirmCommand uses it to find the
        /// matching cached QR result.
        /// </summary>
        private ConvertCoinPrice CurrentConvertCoinPrice;
        private ConvertCoinPrice _convertCoinPrice1Month;
        private ConvertCoinPrice _convertCoinPrice3Month;
        private ConvertCoinPrice _convertCoinPrice6Month;
        private ConvertCoinPrice _convertCoinPrice12Month;
        private List<ConvertCoinPrice> _lstConvertCoinPrice;
        /// <summary>
        /// Caches one server QR response per plan object, so switching back to a plan reuses its
        /// code and order numbers instead of requesting new ones.
        /// </summary>
        private Dictionary<ConvertCoinPrice, QRCodeModel> dic_convertCoinPrice_QR;
        /// <summary>
        /// Holds the countdown worker so that ClosingCommand can cancel it.
        /// </summary>
        private BackgroundWorker _expireWorker;

        /// <summary>
        /// A new ActionCommand is built on each get, so callers should not rely on getting the same
        /// command instance twice.
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    // The image is created through the preview window's dispatcher so that the
                    // BitmapImage belongs to the UI thread.
                    PluginSettings.PreviewWindow.Dispatcher.Invoke(new Action(() => {
                        Uri uri = new Uri(Path.Combine(PluginSettings.GetCallingDirectory(), "Images", "wechat.jpg"), UriKind.Absolute);

                        ImageWeChat = new BitmapImage(uri);
                }));
                    // Login is checked before the price list is fetched, because the following
                    // server calls depend on a valid session.
                    ClientCommon.CheckTokenAndLogin(PluginSettings.PreviewWindow, ProductName.GIS4CAD);

                    _lstConvertCoinPrice = ClientCommon.GetConvertCoinList();
                    // With fewer than four entries nothing is set up: no labels, no countdown and
                    // no default plan. The click commands themselves need at least five entries.
                    if (_lstConvertCoinPrice.Count >= 4)
                    {
                        // Entries tagged with this product are preferred. Each missing month is
                        // then filled from entries whose ProductName is null, which act as shared
                        // defaults.
                        var lstConvertCoinPrice = _lstConvertCoinPrice.Where(m => m.ProductName == ProductName.GIS4CAD.ToString());

                        _convertCoinPrice1Month = lstConvertCoinPrice.FirstOrDefault(m => m.Month == 1);
                        _convertCoinPrice3Month = lstConvertCoinPrice.FirstOrDefault(m => m.Month == 3);
                        _convertCoinPrice6Month = lstConvertCoinPrice.FirstOrDefault(m => m.Month == 6);
                        _convertCoinPrice12Month = lstConvertCoinPrice.FirstOrDefault(m => m.Month == 12);

                        if (_convertCoinPrice1Month == null)
                        {
                            _convertCoinPrice1Month = _lstConvertCoinPrice.FirstOrDefault(m => m.Month == 1 && m.ProductName == null);
                        }
                        if (_convertCoinPrice3Month == null)
                        {
                            _convertCoinPrice3Month = _lstConvertCoinPrice.FirstOrDefault(m => m.Month == 3 && m.ProductName == null);
                        }
                        if (_convertCoinPrice6Month == null)
                        {
                            _convertCoinPrice6Month = _lstConvertCoinPrice.FirstOrDefault(m => m.Month == 6 && m.ProductName == null);
                        }
                        if (_convertCoinPrice12Month == null)
                        {
                            _convertCoinPrice12Month = _lstConvertCoinPrice.FirstOrDefault(m => m.Month == 12 && m.ProductName == null);
                        }
                        // Price is in cents, so it is divided by 100 and rounded to whole yuan;
                        // for example, 3000 becomes "1个月-30 元".
                        Coin1 = _convertCoinPrice1Month.Month + "个月-" + Math.Round(_convertCoinPrice1Month.Price / 100d) + " 元";
                        // The discount compares the plan price with the same number of months at
                        // the one-month price, rounds to two decimals and multiplies by ten to
                        // give a 折 figure. For example, 8100 / (3000 × 3) = 0.9 gives 9 折.
                        Coin2 = _convertCoinPrice3Month.Month + "个月-" + Math.Round(_convertCoinPrice3Month.Price / 100d) + " 元" +
                            "   (" + (Math.Round(1.0 * _convertCoinPrice3Month.Price / (_convertCoinPrice1Month.Price * _convertCoinPrice3Month.Month.Value * 1.0),2)*10) + " 折)";
                        // Same formula over twelve months: with a one-month price of 3000, 28800 /
                        // 36000 = 0.8 gives "8 折".
                        Coin3 = _convertCoinPrice12Month.Month + "个月-" + Math.Round(_convertCoinPrice12Month.Price / 100d) + " 元" +
                            "   (" + (Math.Round(1.0 * _convertCoinPrice12Month.Price / (_convertCoinPrice1Month.Price * _convertCoinPrice12Month.Month.Value * 1.0), 2)*10)+" 折)";

                        // The countdown starts before the default plan is selected, so the
                        // deadline label shows while the first QR code is requested.
                        SynchronzieState();
                        IsCoin3Checked = true;
                        //点击切换支付方式
                        Coin3ClickCommand.Execute(null);

                        IsPayPriceVisibility = Visibility.Visible;
                    }

                });
            }
        }

        /// <summary>
        /// Cancels the countdown when the dialog closes, so its completion handler does not set
        /// DialogResult after the window is gone.
        /// </summary>
        public ICommand ClosingCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    SynchronzieStateClosing();
                });
            }
        }

        #region 设置到期时间lable
        /// <summary>
        /// Counts down from 300 seconds on a BackgroundWorker thread. When the count reaches zero
        /// without being cancelled, DialogResult is set to false.
        /// </summary>
        private void SynchronzieState()
        {
            int expireSeconds = 300;
            _expireWorker = new System.ComponentModel.BackgroundWorker();
            _expireWorker.WorkerSupportsCancellation = true;

            this._expireWorker.DoWork +=
                (sender1, e1) =>
                {
                    BackgroundWorker worker = sender1 as BackgroundWorker;
                    // Cancellation is checked once per pass, so CancelAsync takes effect within
                    // about one second, after the current sleep ends.
                    while (true)
                    {
                        if (worker.CancellationPending)
                        {
                            e1.Cancel = true;
                            break;
                        }
                        else
                        {
                            if (expireSeconds == 0)
                                break;
                            // Deadline = now + remaining seconds. Because now advances by one
                            // second while the remaining count drops by one, the shown time stays
                            // about the same: 10:00:00 + 300 s and 10:00:01 + 299 s both give
                            // 10:05:00. The format-and-parse round trip drops fractional seconds.
                            this.expire_in = ((DateTime.Parse(DateTime.Now.ToString("yyyy/M/d HH:mm:ss"))).AddSeconds(expireSeconds)).ToString("yyyy年M月d日 HH:mm:ss");

                            System.Threading.Thread.Sleep(1000);
                            expireSeconds--;
                        }
                    }
                };
            //完成时的回调
            this._expireWorker.RunWorkerCompleted +=
                (sender1, e1) =>
                {
                    // A cancelled run, from ClosingCommand, leaves DialogResult untouched; only a
                    // natural timeout reaches the assignment below.
                    if (e1.Cancelled)
                        return;
                    try
                    {
                        // Any exception from setting DialogResult, for example when the dialog is
                        // already closed, is ignored.
                        DialogResult = false;
                    }
                    catch
                    {
                    }
                };
            //运行该后台进程
            _expireWorker.RunWorkerAsync();
        }

        #endregion

        /// <summary>
        /// Does nothing if the countdown was never started, that is, when the price list had too
        /// few entries.
        /// </summary>
        private void SynchronzieStateClosing()
        {
            if (this._expireWorker != null)
            {
                this._expireWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Selects the one-month plan. It shows no discount because that plan is the base of the
        /// discount calculation.
        /// </summary>
        public ICommand Coin1ClickCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    if (_lstConvertCoinPrice.Count >= 5)
                    {
                        BusyContent = "正在生成支付宝二维码……";
                        IsBusy = true;
                        // CurrentConvertCoinPrice must be set before QROfCurrentConvertCoinPrice
                        // runs, because that method reads it to choose the cache entry.
                        CurrentConvertCoinPrice = _convertCoinPrice1Month;
                        QROfCurrentConvertCoinPrice();
                        IsDiscountVisibility = Visibility.Collapsed;
                        IsBusy = false;
                    }
                });
            }
        }

        public ICommand Coin2ClickCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    if (_lstConvertCoinPrice.Count >= 5)
                    {
                        BusyContent = "正在生成支付宝二维码……";
                        IsBusy = true;
                        CurrentConvertCoinPrice = _convertCoinPrice3Month;
                        // Same 折 formula as the Coin2 label, for example 0.9 × 10 gives "9",
                        // stored for the separate discount display.
                        Discount = (Math.Round(1.0 * CurrentConvertCoinPrice.Price / (_convertCoinPrice1Month.Price * CurrentConvertCoinPrice.Month.Value * 1.0), 2) * 10).ToString();
                        QROfCurrentConvertCoinPrice();
                        IsDiscountVisibility = Visibility.Visible;
                        IsBusy = false;
                    }
                });
            }
        }

        public ICommand Coin3ClickCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    if (_lstConvertCoinPrice.Count >= 5)
                    {
                        BusyContent = "正在生成支付宝二维码……";
                        IsBusy = true;
                        CurrentConvertCoinPrice = _convertCoinPrice12Month;
                        // For the 12-month plan, for example 28800 / (3000 × 12) = 0.8 gives "8".
                        Discount = (Math.Round(1.0 * CurrentConvertCoinPrice.Price / (_convertCoinPrice1Month.Price * CurrentConvertCoinPrice.Month.Value * 1.0), 2) * 10).ToString();
                        QROfCurrentConvertCoinPrice();
                        IsDiscountVisibility = Visibility.Visible;
                        IsBusy = false;
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing unless a plan is selected and its QR result is cached. Polling runs
        /// synchronously on the command's thread, so it can block for about twenty seconds.
        /// </summary>
        public ICommand PayConfirmCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    QRCodeModel codeModel = null;
                    if (CurrentConvertCoinPrice != null && dic_convertCoinPrice_QR.ContainsKey(CurrentConvertCoinPrice))
                    {
                        codeModel = dic_convertCoinPrice_QR[CurrentConvertCoinPrice];
                        // An empty order_sn means no real order was created, for example the
                        // fallback model from GetRechargeQRModel. The user is told so, and the
                        // dialog ends.
                        if (!string.IsNullOrEmpty(codeModel.order_sn))
                        {
                            BusyContent = "请耐心等待服务端返回时间……";
                            IsBusy = true;
                            if (!string.IsNullOrEmpty(codeModel.order_sn) && !string.IsNullOrEmpty(codeModel.out_order_sn))
                            {
                                int retryCount = 20;
                                int liCount = 0;
                                // Polls once a second, up to 20 times. A hit shows the new expiry
                                // date, sets DialogResult to true and breaks out of the loop.
                                for (; liCount < retryCount; liCount++)
                                {
                                    if (ClientCommon.GetOrderExist(codeModel.order_sn, codeModel.out_order_sn))
                                    {
                                        IsBusy = false;
                                        var userModel = ClientCommon.GetUser(PluginSettings.PreviewWindow, ProductName.GIS4CAD, PluginSettings.GetProductVersion().ToString());
                                        if (userModel != null)
                                        {
                                            // GIS4CADVIPExpireDate is read with .Value, so the
                                            // returned user is expected to carry an expiry date
                                            // after a successful payment.
                                            MessageBoxHelper.ShowMessage(PluginSettings.PreviewWindow, "支付成功！有效期截止时间：" + userModel.GIS4CADVIPExpireDate.Value.ToString("yyyy年M月d日"), null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                        else
                                        {
                                            MessageBoxHelper.ShowMessage(PluginSettings.PreviewWindow, "查询用户信息出错", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                        DialogResult = true;
                                        break;
                                    }
                                    System.Threading.Thread.Sleep(1000);
                                }
                                // liCount equals retryCount only when the loop finished without a
                                // break, that is, when no order was found in any attempt.
                                if (liCount == retryCount)
                                {
                                    IsBusy = false;
                                    MessageBoxHelper.ShowMessage(PluginSettings.PreviewWindow, "请稍后登陆桌面插件查看是否已生成！", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                            else
                            {
                                IsBusy = false;
                                MessageBoxHelper.ShowMessage(PluginSettings.PreviewWindow, "二维码中未生成订单号！", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        else
                        {
                            MessageBoxHelper.ShowMessage(PluginSettings.PreviewWindow, "尚未生成支付二维码！", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            DialogResult = true;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Hides the price first and shows it again only after a QR result is available, so a stale
        /// price is not shown while a new request runs.
        /// </summary>
        private void QROfCurrentConvertCoinPrice()
        {
            IsPayPriceVisibility = Visibility.Collapsed;

            QRCodeModel codeModel = null;
            // A cache hit skips the server call. The order numbers stay the same on later
            // confirms, because the cached result is reused.
            if (dic_convertCoinPrice_QR.ContainsKey(CurrentConvertCoinPrice))
            {
                codeModel = dic_convertCoinPrice_QR[CurrentConvertCoinPrice];
            }
            else
            {
                codeModel = GetRechargeQRModel(CurrentConvertCoinPrice);
                if (codeModel == null)
                {
                    MessageBoxHelper.ShowMessage(PluginSettings.PreviewWindow, "二维码服务端生成失败，请联系我们。", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.DialogResult = true;
                }
                // The result is cached even when it is null, so a failed plan is not requested
                // again during this dialog.
                dic_convertCoinPrice_QR.Add(CurrentConvertCoinPrice, codeModel);
            }
            if (codeModel != null)
            {
                // An empty qr, such as from the fallback model, clears the image instead of
                // encoding an empty string.
                if (!string.IsNullOrEmpty(codeModel.qr))
                    QRCodeImage = ClientCommon.GeneratorQRCode(codeModel.qr);
                else
                    QRCodeImage = null;
                // pay_price is in cents as a digit string, so a dot is placed before the last two
                // digits: "2990" becomes "29.90". Strings of two digits or fewer leave PayPrice as
                // it was.
                if (codeModel.pay_price.Length > 2)
                    PayPrice = codeModel.pay_price.Insert(codeModel.pay_price.Length - 2, ".");

                IsPayPriceVisibility = Visibility.Visible;
            }
        }

        #region RechargeQRCode
        /// <summary>
        /// Posts a form-encoded body, for example coin_total=3000&amp;product_name=GIS4CAD, to the
        /// recharge URL. The QR data is returned only when the call succeeds and the payload
        /// reports code "0000" with message "操作成功".
        /// </summary>
        private QRCodeModel GetRechargeQRModel(ConvertCoinPrice convertCoinPrice)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append("coin_total=" + convertCoinPrice.Price.ToString());
            stringBuilder.Append("&product_name=" + ProductName.GIS4CAD.ToString());
            JsonResponse jsonResponse = ClientCommon.PostDataDecryptAndAutoLogin(PluginSettings.PreviewWindow, ProductName.GIS4CAD, PluginSettings.GetProductVersion().ToString(), stringBuilder.ToString(), ClientContext.MemberRechargeURL, "", null);
            if (jsonResponse.success)
            {
                var myWxPay = JsonConvert.DeserializeObject<JsonResponseQR>((jsonResponse.data).ToString());
                if (myWxPay != null)
                {
                    if (myWxPay.code == "0000" && myWxPay.msg == "操作成功")
                    {
                        return myWxPay.data;
                    }
                }
            }
            // Any other outcome returns a model that carries only the price and an empty qr. The
            // price still displays, but PayConfirmCommand will report that no order was created.
            int total_fee = convertCoinPrice.Price;
            string payPrice = total_fee.ToString();
            return new QRCodeModel { pay_price = payPrice, qr = "" };
        }
        #endregion

        /// <summary>
        /// The list and cache are created here so that the click and confirm commands find empty
        /// collections rather than null if they run before LoadedCommand.
        /// </summary>
        public CoinPaymentViewModel()
        {
            IsPayPriceVisibility = Visibility.Collapsed;
            IsDiscountVisibility = Visibility.Collapsed;
            IsCoin2Checked = true;
            _lstConvertCoinPrice = new List<ConvertCoinPrice>();

            dic_convertCoinPrice_QR = new Dictionary<ConvertCoinPrice, QRCodeModel>();
        }
    }
}
